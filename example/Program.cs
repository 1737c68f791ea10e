/*
 * Loads the first argument's file into a PowerPointWriter, converts it with that file's
 * extensionless name and the last two arguments, and writes the result to the second argument's
 * path.
 */
using System;
using System.IO;
using ZENMEREX.XSight.Converters;

// Example <input.docx> <output.pptx> <title style> <subtitle style>
internal static class Program
{
	private static void Main(string[] args)
	{
		if (args.Length != 4)
		{
			Console.Error.WriteLine("usage: Example <input.docx> <output.pptx> <title style> <subtitle style>");
			Environment.Exit(2);
		}

		PowerPointWriter writer = new PowerPointWriter();
		writer.Load(File.ReadAllBytes(args[0]));
		writer.ConvertRtfToPpt(Path.GetFileNameWithoutExtension(args[0]), args[2], args[3]);
		writer.Write(args[1]);
	}
}
