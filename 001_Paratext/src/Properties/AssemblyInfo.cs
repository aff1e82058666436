/*
 * The program's version: the update feed's entries are compared with it.
 */
using System.Reflection;

[assembly: AssemblyVersion("7.0.0.0")]
