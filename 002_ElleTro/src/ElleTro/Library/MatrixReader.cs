/*
 * Reads a comma-separated sparse matrix of doubles: the first line gives rows and columns, and
 * each later line gives a row, a column and a value.
 */
using System;
using System.IO;
using System.Globalization;

namespace ElleTro.Library {
  /// <summary>
  /// This class can read a sparse text matrix in which each non-zero entry
  /// is specified with its position in the matrix.
  /// 
  /// The first line of the file should given the number of
  /// rows and the number of columns.
  /// 
  /// For good interactions with spreadsheets all components of the matrix
  /// are separated by commas.
  /// </summary>
  public class MatrixReader {
    /// <summary>
    /// Attempt to read a sparse matrix of double's from the file specified.
    /// </summary>
    /// <param name="path">The path to the file containing the matrix.</param>
    public static double[,] ReadDoubleMatrix(string path) {
      // A missing file gives null rather than an exception.
      if (!File.Exists(path))
        return null;
      // Read the dimensions of the matrix from the first line of the file.
      using StreamReader reader = new StreamReader(path);
      string line;
      string[] pieces;
      line = reader.ReadLine();
      pieces = line.Split(',');
      int rows = int.Parse(pieces[0]);
      int cols = int.Parse(pieces[1]);
      double[,] results = new double[rows, cols];
      while ((line = reader.ReadLine()) != null) {
        pieces = line.Split(',');
        results[int.Parse(pieces[0], NumberFormatInfo.InvariantInfo), int.Parse(pieces[1], NumberFormatInfo.InvariantInfo)] =
          double.Parse(pieces[2], NumberFormatInfo.InvariantInfo);
      }
      reader.Close();
      return results;
    }
  }
}
