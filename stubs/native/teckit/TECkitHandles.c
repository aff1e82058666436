/*
 * Stands in for the Windows TECkit libraries TECkit_x86.dll (the engine) and
 * TECkit_Compiler_x86.dll (the mapping compiler), both mapped here by Mono's dllmap. The work is
 * done by Debian's TECkit library (package libteckit0, loaded at the first call); this file only
 * hands out small integer handles for the compiled tables and converters, because the program
 * keeps them in 32-bit ints. TECkit_ConvertBuffer asks TECkit to warn when it uses a replacement
 * character (status 0x100), the status the program reads to report a character its mapping lacks.
 */
#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

typedef long Status;
#define kStatus_Exception -6
#define kStatus_InvalidConverter -3
#define kOptionsUnmapped_UseReplacementCharWithWarning 0x01
#define kOptionsComplete_InputIsComplete 0x0100

static Status (*compile)(char *, uint32_t, uint8_t, void *, void *, uint8_t **, uint32_t *);
static void (*disposeCompiled)(uint8_t *);
static Status (*createConverter)(uint8_t *, uint32_t, uint8_t, uint16_t, uint16_t, void **);
static Status (*disposeConverter)(void *);
static Status (*resetConverter)(void *);
static Status (*convertBufferOpt)(void *, const uint8_t *, uint32_t, uint32_t *, uint8_t *, uint32_t, uint32_t *, uint32_t, uint32_t *);

/* Slot n-1 holds the pointer of handle n; a compiled table's slot also keeps its length. */
#define MAX_HANDLES 4096
static void *tables[MAX_HANDLES];
static uint32_t tableLengths[MAX_HANDLES];
static void *converters[MAX_HANDLES];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* Loads Debian's TECkit once; returns 0 when it is missing. */
static int load(void)
{
	static int loaded = 0;
	pthread_mutex_lock(&lock);
	if (!loaded)
	{
		void *engine = dlopen("libTECkit.so.0", RTLD_NOW | RTLD_LOCAL);
		void *compiler = dlopen("libTECkit_Compiler.so.0", RTLD_NOW | RTLD_LOCAL);
		if (engine && compiler)
		{
			compile = dlsym(compiler, "TECkit_Compile");
			disposeCompiled = dlsym(compiler, "TECkit_DisposeCompiled");
			createConverter = dlsym(engine, "TECkit_CreateConverter");
			disposeConverter = dlsym(engine, "TECkit_DisposeConverter");
			resetConverter = dlsym(engine, "TECkit_ResetConverter");
			convertBufferOpt = dlsym(engine, "TECkit_ConvertBufferOpt");
			loaded = 1;
		}
		else
			fprintf(stderr, "TECkit stand-in: %s (install Debian's libteckit0)\n", dlerror());
	}
	pthread_mutex_unlock(&lock);
	return loaded;
}

/* Stores the pointer in a free slot and returns its handle, or 0 when all are taken. */
static int32_t add(void **slots, void *pointer)
{
	int32_t handle = 0;
	pthread_mutex_lock(&lock);
	for (int i = 0; i < MAX_HANDLES && handle == 0; i++)
		if (slots[i] == NULL)
		{
			slots[i] = pointer;
			handle = i + 1;
		}
	pthread_mutex_unlock(&lock);
	return handle;
}

static void *get(void **slots, int32_t handle)
{
	return handle > 0 && handle <= MAX_HANDLES ? slots[handle - 1] : NULL;
}

/* Clears the handle's slot and returns the pointer it held. */
static void *take(void **slots, int32_t handle)
{
	pthread_mutex_lock(&lock);
	void *pointer = get(slots, handle);
	if (pointer)
		slots[handle - 1] = NULL;
	pthread_mutex_unlock(&lock);
	return pointer;
}

Status TECkit_Compile(char *txt, uint32_t len, uint8_t doCompression, void *errFunc, void *userData,
	int32_t *outTable, uint32_t *outLen)
{
	uint8_t *table;
	*outTable = 0;
	if (!load())
		return kStatus_Exception;
	Status status = compile(txt, len, doCompression, errFunc, userData, &table, outLen);
	if (status != 0)
		return status;
	*outTable = add(tables, table);
	if (*outTable == 0)
	{
		disposeCompiled(table);
		return kStatus_Exception;
	}
	tableLengths[*outTable - 1] = *outLen;
	return 0;
}

void TECkit_DisposeCompiled(int32_t table)
{
	void *pointer = take(tables, table);
	if (pointer)
		disposeCompiled(pointer);
}

/*
 * The program calls this with either the table's bytes or the handle of a table compiled here
 * (an int); a handle is told apart by being a live table handle of the same length.
 */
Status TECkit_CreateConverter(uint8_t *mapping, uint32_t mappingSize, uint8_t mapForward,
	uint16_t sourceForm, uint16_t targetForm, int32_t *converter)
{
	void *made;
	*converter = 0;
	if (!load())
		return kStatus_Exception;
	int32_t handle = (int32_t)(uintptr_t)mapping;
	pthread_mutex_lock(&lock);
	void *compiled = get(tables, handle);
	if (compiled && tableLengths[handle - 1] == mappingSize)
		mapping = compiled;
	pthread_mutex_unlock(&lock);
	Status status = createConverter(mapping, mappingSize, mapForward, sourceForm, targetForm, &made);
	if (status != 0)
		return status;
	*converter = add(converters, made);
	if (*converter == 0)
	{
		disposeConverter(made);
		return kStatus_Exception;
	}
	return 0;
}

Status TECkit_DisposeConverter(int32_t converter)
{
	void *pointer = take(converters, converter);
	return pointer ? disposeConverter(pointer) : kStatus_InvalidConverter;
}

Status TECkit_ResetConverter(int32_t converter)
{
	void *pointer = get(converters, converter);
	return pointer ? resetConverter(pointer) : kStatus_InvalidConverter;
}

Status TECkit_ConvertBuffer(int32_t converter, const uint8_t *inBuffer, uint32_t inLength, uint32_t *inUsed,
	uint8_t *outBuffer, uint32_t outLength, uint32_t *outUsed, uint8_t inputIsComplete)
{
	void *pointer = get(converters, converter);
	if (!pointer)
		return kStatus_InvalidConverter;
	uint32_t options = kOptionsUnmapped_UseReplacementCharWithWarning;
	if (inputIsComplete)
		options |= kOptionsComplete_InputIsComplete;
	return convertBufferOpt(pointer, inBuffer, inLength, inUsed, outBuffer, outLength, outUsed, options, NULL);
}
