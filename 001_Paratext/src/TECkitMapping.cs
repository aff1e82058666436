/*
 * Converts between legacy-encoded bytes and .NET strings, using either a Windows code page or a
 * TECkit mapping loaded from a file. TECKit reads the mapping file and compiles it unless it
 * already starts with a compiled-table signature. It then builds two native converters, one from
 * bytes to UTF-16LE and one back, and both handles live until the finalizer releases them. Each
 * conversion resets the matching converter, runs it into an output buffer that grows on demand,
 * then decodes or copies the result. TECKitWrapper uses a code page when the encoding name parses
 * as an integer, and otherwise a TECkit file in the given directory.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

namespace Paratext
{
	#region TECKit public class
	/// <summary>
	/// Every conversion writes into the single buffer field, so calls on the same instance must not
	/// overlap.
	/// </summary>
	public class TECKit
	{
		private string fileName;
		/// <summary>
		/// Native handle of the forward converter, from the input form to UTF-16LE; zero means none
		/// exists, which the finalizer checks before releasing it.
		/// </summary>
		private int converterAddress;
		/// <summary>
		/// Handle of the converter that runs the same mapping backwards, from UTF-16LE to the input
		/// form; Convert(string) uses it.
		/// </summary>
		private int reverseConverterAddress;
		private TECKit_EncodingForm inForm;
		private TECKit_EncodingForm outForm;
		/// <summary>
		/// Output buffer shared by both Convert directions; it starts at 64 KB, is replaced by a
		/// larger array when input needs more room, and never shrinks.
		/// </summary>
		private byte[] buffer;
		/// <summary>
		/// The .NET "utf-16" encoding is little-endian, which matches the UTF16LE output form the
		/// converters produce and consume.
		/// </summary>
		private Encoding utf16Encoding;

		#region PInvoke static functions
		//--------------------------
		// from TECkit_compiler.h
		[DllImport("TECkit_Compiler_x86.dll")]
		public extern static int TECkit_Compile(
			[In] byte[] data,
			int len,
			byte doCompression,
			Delegate errFunc,
			[In] byte[] userData,
			out int outTableAddress,
			out int outLength);

		[DllImport("TECkit_Compiler_x86.dll")]
		public extern static int TECkit_DisposeCompiled(int tableAddress);

		//---------------------
		// from TECkit.h
		[DllImport("TECkit_x86.dll")]
		public extern static int TECkit_CreateConverter(
			[In] byte[] mapping,
			int mappingSize,
			byte mapForward,
			TECKit_EncodingForm sourceForm,
			TECKit_EncodingForm targetForm,
			out int converter);

		[DllImport("TECkit_x86.dll")]
		public extern static int TECkit_CreateConverter(
			int tableAddress,
			int tableSize,
			byte mapForward,
			TECKit_EncodingForm sourceForm,
			TECKit_EncodingForm targetForm,
			out int converter);

		[DllImport("TECkit_x86.dll")]
		public extern static int TECkit_DisposeConverter(int converterAddress);

		[DllImport("TECkit_x86.dll")]
		public extern static int TECkit_ResetConverter(
			int converterAddress);

		[DllImport("TECkit_x86.dll")]
		public extern static int TECkit_ConvertBuffer(
			int converter,
			[In] byte[] inBuffer,
			int inLength,
			out int inUsed,
			[Out] byte[] outBuffer,
			int outLength,
			out int outUsed,
			byte inputIsComplete);
		#endregion


		private readonly string msgInvalidTeckitTable = NetLoc.Localizer.Str("{0}: Invalid TECkit table ({1})");
		private readonly string msgTeckitConversionFailed = NetLoc.Localizer.Str("{0}: TECkit conversion failed ({1})");

		// TECkit "last_status" return values
		private readonly int kUseReplacementCharWithWarning = 0x01;
		private readonly int kInputIsComplete = 0x100;
		/// <summary>
		/// A status keeps warnings in the high byte and the basic result in the low byte; for
		/// example 0x0101 masks to basic 0x01 (output buffer full) and warning 0x0100 (replacement
		/// character used).
		/// </summary>
		private readonly int kStatusMask_Warning = 0xFF00;
		private readonly int kStatus_UsedReplacement = 0x100;	// successful conversion, but used ReplacementChar
		private readonly int kStatusMask_Basic = 0x00FF;
		private readonly int kStatus_OutputBufferFull = 0x01;

		#region TECKit_converter() constructor
		/// <summary>
		/// unicodeToUnicode selects UTF-8 input instead of raw bytes; output is UTF-16LE either
		/// way. A missing file throws from File.ReadAllBytes, and a failed native call throws with
		/// the localized invalid-table message.
		/// </summary>
		public TECKit(string fileName, bool unicodeToUnicode)
		{
			this.fileName = fileName;

			if(unicodeToUnicode)
			{
				inForm = TECKit_EncodingForm.UTF8;
				outForm = TECKit_EncodingForm.UTF16LE;
			}
			else
			{
				inForm = TECKit_EncodingForm.Bytes;
				outForm = TECKit_EncodingForm.UTF16LE;
			}
			buffer = new byte[1024*64];

			byte[] rawData = File.ReadAllBytes(fileName);
			utf16Encoding = System.Text.Encoding.GetEncoding("utf-16");

			// A file shorter than four bytes cannot carry a signature, so it goes straight to the
			// compiler.
			if(rawData.Length >= 4)
			{
				// Either four-byte signature marks a table that is already compiled, so it is
				// passed to the converter without compiling.
				if((rawData[0] == 'q' && rawData[1] == 'M' && rawData[2]== 'a' && rawData[3]== 'p') ||
					(rawData[0] == 'z' && rawData[1] == 'Q' && rawData[2] == 'm' && rawData[3] == 'p'))
				{
					ConstructFromCompiledTable(rawData);
					return;
				}
			}

			ConstructByCompilingTable(rawData);
		}

		private void ConstructFromCompiledTable(byte[] table)
		{
			// Starting from zero means the finalizer releases only handles that were actually
			// created, even if the second creation fails.
			converterAddress = 0;
			reverseConverterAddress = 0;

			// The third argument sets the direction: 1 maps forward from inForm to outForm; 0 maps
			// backward with the forms swapped, which builds the reverse converter.
			int result = TECkit_CreateConverter(table, table.Length, 1, inForm, outForm, out converterAddress);
			if (result != 0)
			{
				// The prefixes (a) to (e) show which of the five creation steps failed; the native
				// result code follows the file name.
				throw new Exception(String.Format("(a) " + msgInvalidTeckitTable, fileName, result.ToString()));
			}
			result = TECkit_CreateConverter(table, table.Length, 0, outForm, inForm, out reverseConverterAddress);
			if (result != 0)
			{
				throw new Exception(String.Format("(b) " + msgInvalidTeckitTable, fileName, result.ToString()));
			}
		}

		private void ConstructByCompilingTable(byte[] source)
		{
			converterAddress = 0;
			reverseConverterAddress = 0;

			int compiled;
			int compiledLength;
			// Compiles with compression flag 1 and no error callback; the compiled table stays in
			// native memory and is known only by the returned address and length.
			int result = TECkit_Compile(source, source.Length, 1, null, null, out compiled, out compiledLength);
			if (result != 0)
			{
				throw new Exception(String.Format("(c) " + msgInvalidTeckitTable, fileName, result.ToString()));
			}

			try
			{
				result = TECkit_CreateConverter(compiled, compiledLength, 1, inForm, outForm, out converterAddress);
				if (result != 0)
				{
					throw new Exception(String.Format("(d) " + msgInvalidTeckitTable, fileName, result.ToString()));
				}
				result = TECkit_CreateConverter(compiled, compiledLength, 0, outForm, inForm, out reverseConverterAddress);
				if (result != 0)
				{
					throw new Exception(String.Format("(e) " + msgInvalidTeckitTable, fileName, result.ToString()));
				}
			}
			finally
			{
				// Runs whether or not converter creation threw, so the compiled table is always
				// released.
				TECkit_DisposeCompiled(compiled);
			}
		}

		/// <summary>
		/// Releases both native converters; zeroing each handle guards against a second release.
		/// </summary>
		~TECKit()
		{
			if (converterAddress != 0)
			{
				TECkit_DisposeConverter(converterAddress);
				converterAddress = 0;
			}

			if (reverseConverterAddress != 0)
			{
				TECkit_DisposeConverter(reverseConverterAddress);
				reverseConverterAddress = 0;
			}
		}
		#endregion

		#region Convert(byte[]) function
		public string Convert(byte[] inBuffer)
		{
			bool usedDefaultReplacement;
			return Convert(inBuffer, out usedDefaultReplacement);
		}

		public string Convert(byte[] inBuffer, out bool usedDefaultReplacement)
		{
			// Allows four output bytes per input byte plus 512 spare. For example, 20,000 bytes
			// need 80,512, which exceeds the initial 65,536 and replaces the buffer, while 100
			// bytes need only 912 and reuse it.
			int requiredBufferLength = inBuffer.Length * 4 + 512;
			if (requiredBufferLength > buffer.Length)
			{
				buffer = new byte[requiredBufferLength];
			}

			// Clears converter state left by the previous call, since each call passes complete
			// input (last argument 1).
			TECkit_ResetConverter(this.converterAddress);

			int numBytesParsed;
			int numOutBytes;
			int result = TECkit_ConvertBuffer(this.converterAddress, inBuffer, inBuffer.Length, out numBytesParsed, buffer, buffer.Length, out numOutBytes, 1);
			// When the output buffer is full, the buffer doubles and the whole conversion restarts
			// with another reset. This repeats until the output fits.
			if ((result & kStatusMask_Basic) == kStatus_OutputBufferFull)
			{
				buffer = new byte[buffer.Length * 2];
				return Convert(inBuffer, out usedDefaultReplacement);
			}

			// Only the high-byte warning bits decide this flag; a status of 0x0100 sets it.
			usedDefaultReplacement = ((result & kStatusMask_Warning) == kStatus_UsedReplacement);
			// Warnings are stripped so that a status such as 0x0100 becomes 0 and succeeds; any
			// remaining basic code throws the conversion-failed message.
			result &= ~kStatusMask_Warning;

			if (result != 0)
			{
				throw new Exception(String.Format(msgTeckitConversionFailed, fileName,result.ToString()));
			}

			// Only the first numOutBytes bytes of the shared buffer belong to this call.
			return Utf16BytesToString(buffer, numOutBytes);
		}

		private string Utf16BytesToString(byte[] data, int length)
		{
			Decoder decoder = utf16Encoding.GetDecoder();
			// Allocates one char per two bytes, so the returned string has exactly length/2 chars.
			char[] target = new char[length/2];
			int utf16BytesUsed;
			int utf16CharsMade;
			bool completed;
			decoder.Convert(data, 0, length, target, 0, target.Length,
				true, out utf16BytesUsed, out utf16CharsMade, out completed);
			return new string(target);
		}
		#endregion

		#region Convert(string) function
		public byte[] Convert(string text)
		{
			bool usedDefaultReplacement;
			return Convert(text, out usedDefaultReplacement);
		}

		public byte[] Convert(string text, out bool usedDefaultReplacement)
		{
			// Allows eight output bytes per char plus 512; for example, 10,000 chars need 80,512
			// bytes, which exceeds the initial buffer.
			int requiredBufferLength = text.Length * 8 + 512;
			if (requiredBufferLength > buffer.Length)
			{
				buffer = new byte[requiredBufferLength];
			}

			// The reverse converter takes UTF-16LE bytes as input, so the string is encoded first.
			byte[] utf16BytesText = StringToUtf16Bytes(text);

			TECkit_ResetConverter(this.reverseConverterAddress);


			int numBytesParsed;
			int numOutBytes;
			int result = TECkit_ConvertBuffer(this.reverseConverterAddress, utf16BytesText, utf16BytesText.Length, out numBytesParsed, buffer, buffer.Length, out numOutBytes, 1);
			if ((result & kStatusMask_Basic) == kStatus_OutputBufferFull)
			{
				buffer = new byte[buffer.Length * 2];
				return Convert(text, out usedDefaultReplacement);
			}

			usedDefaultReplacement = ((result & kStatusMask_Warning) == kStatus_UsedReplacement);
			result &= ~kStatusMask_Warning;
			if (result != 0)
			{
				throw new Exception(String.Format(msgTeckitConversionFailed, fileName, result.ToString()));
			}

			// Copies only the bytes this call produced, because the shared buffer is larger and is
			// reused by later calls.
			byte[] ret = new byte[numOutBytes];
			for (int i=0; i < numOutBytes; i++)
			{
				ret[i] = buffer[i];
			}
			return ret;
		}

		private byte[] StringToUtf16Bytes(string text)
		{
			char[] chars = text.ToCharArray();
			Encoder encoder = utf16Encoding.GetEncoder();
			// Two bytes per UTF-16 code unit is exactly enough for the whole string.
			byte[] bufferBytes = new byte[chars.Length*2];
			int charsUsed;
			int bytesMade;
			bool completed;
			encoder.Convert(chars, 0, chars.Length, bufferBytes, 0, bufferBytes.Length,
				true, out charsUsed, out bytesMade, out completed);
			return bufferBytes;
		}
		#endregion
	}
	#endregion

	/// <summary>
	/// Can get Codepage number or TECkit.
	/// First tries to create it as a codepage number, throwing an exception if it can't get the codepage.
	/// If that fails, tries TECkit, which throws an exception if it can't create the TECkit_Converter object.
	/// This doesn't currently handle other codecs, such as BZip.
	/// </summary>
	public class TECKitWrapper
	{
		/// <summary>
		/// Set only when the encoding name named an existing file; while set, both Convert
		/// directions go through it and the code-page encodings are not consulted.
		/// </summary>
		private TECKit tecKit;
		private int codePage;
		/// <summary>
		/// Throws on bytes or chars the code page cannot map; encodingNoExceptions handles the same
		/// input by substituting replacements instead.
		/// </summary>
		private Encoding encodingWithExceptions;
		private Encoding encodingNoExceptions;

		/// <summary>
		/// Creates a codec from a codepage number or from a TECkit file; a file that does not exist
		/// throws FileNotFoundException.
		/// </summary>
		/// <param name="encodingName">Either an integer value (a codepage) or a file name, eg, 'manni.tec'.</param>
		/// <param name="directory">The directory the encoding name lives in, if it is not an integer and not in the project directory.</param>
		public TECKitWrapper(string encodingName, string directory)
		{
			// For example, "1252" becomes a code page; "manni.tec" is combined with directory and
			// looked up as a file. Encoding.GetEncoding throws for an unknown code page number.
			if (int.TryParse(encodingName, out codePage))
			{
				// Integer means it is a codepage
				encodingNoExceptions = Encoding.GetEncoding(codePage);
				encodingWithExceptions = Encoding.GetEncoding(codePage,
					EncoderFallback.ExceptionFallback,
					DecoderFallback.ExceptionFallback);
				return;
			}
			string tecKitFile = Path.Combine(directory, encodingName);
			if (File.Exists(tecKitFile))
			{
				// false selects raw byte input, so the mapping decodes legacy bytes to UTF-16LE.
				tecKit = new TECKit(tecKitFile, false);
				return;
			}
			throw new FileNotFoundException("Encoding not found: " + tecKitFile, tecKitFile);
		}

		/// <summary>
		/// Translates array of bytes into string
		/// </summary>
		/// <param name="data">The bytes to be translated</param>
		/// <returns>The encoded string</returns>
		public string Convert(byte[] data)
		{
			bool usedDefaultReplacement;
			return Convert(data, out usedDefaultReplacement);
		}

		/// <summary>
		/// Translates array of bytes into string
		/// </summary>
		/// <param name="data">The bytes to be translated</param>
		/// <param name="usedDefaultReplacement">Whether characters had to be replaced with default replacements</param>
		/// <returns>The encoded string</returns>
		public string Convert(byte[] data, out bool usedDefaultReplacement)
		{
			if (tecKit != null)
				return tecKit.Convert(data, out usedDefaultReplacement);
			// Tries a strict decode first; on any exception it decodes again with the lenient
			// encoding and reports that replacements were used.
			try
			{
				// A fresh decoder for each attempt means no partial state from the failed strict
				// attempt carries into the retry.
				Decoder decoder = encodingWithExceptions.GetDecoder();
				string text = Convert(data, decoder);
				usedDefaultReplacement = false;
				return text;
			}
			catch
			{
				Decoder decoder = encodingNoExceptions.GetDecoder();
				string text = Convert(data, decoder);
				usedDefaultReplacement = true;
				return text;
			}
		}

		private string Convert(byte[] data, Decoder decoder)
		{
			// Reserves one char per input byte and then trims the string to the number of chars
			// actually produced.
			char[] target = new char[data.Length];
			int bytesUsed, targetCharsMade;
			bool completed;
			decoder.Convert(data, 0, data.Length, target, 0, target.Length,
				true, out bytesUsed, out targetCharsMade,
				out completed);
			return new string(target).Substring(0, targetCharsMade);
		}

		/// <summary>
		/// Translates the string to bytes.
		/// </summary>
		/// <param name="text">Text to be translated</param>
		/// <returns>Bytes to be written to file</returns>
		public byte[] Convert(string text)
		{
			bool usedDefaultReplacement;
			return Convert(text, out usedDefaultReplacement);
		}

		/// <summary>
		/// Translates the string to bytes.
		/// </summary>
		/// <param name="text">Text to be translated</param>
		/// <param name="usedDefaultReplacement">Whether characters are replaced with default replacements</param>
		/// <returns>Bytes to be written to file</returns>
		public byte[] Convert(string text, out bool usedDefaultReplacement)
		{
			// The out parameter must be assigned on every path, including the TECkit branch.
			usedDefaultReplacement = false;
			if (tecKit != null)
				return tecKit.Convert(text, out usedDefaultReplacement);
			// Same strategy as decoding: a strict encoder first, then a lenient retry with the
			// replacement flag set if it throws.
			try
			{
				Encoder encoder = encodingWithExceptions.GetEncoder();
				byte[] bytes = Convert(text, encoder);
				usedDefaultReplacement = false;
				return bytes;
			}
			catch
			{
				Encoder encoder = encodingNoExceptions.GetEncoder();
				byte[] bytes = Convert(text, encoder);
				usedDefaultReplacement = true;
				return bytes;
			}
		}

		private byte[] Convert(string text, Encoder encoder)
		{
			// Reserves four bytes per char; only the bytes actually produced are copied out below.
			byte[] data = new byte[4 * text.Length]; // maybe TECkit would expand, but more likely not
			int bytesUsed;
			char[] chars = text.ToCharArray();
			int charsUsed;
			bool completed;
			encoder.Convert(chars, 0, chars.Length, data, 0, data.Length,
				true, out charsUsed, out bytesUsed, out completed);
			byte[] ret = new byte[bytesUsed];
			for (int i = 0; i < bytesUsed; i++)
				ret[i] = data[i];
			return ret;
		}
	}
}
