/*
 * Exercises small ElleTro.Library helpers, one per test: a display/value list that fills a combo
 * box, a graph with live and killed nodes, a sparse matrix file reader, path joining and cutting,
 * a tuple used as a dictionary key, and registry reads and writes. The file and registry tests
 * create unique temporary names, so runs don't share data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using ElleTro.Library;
using Xunit;

namespace Tests.Library
{
    public class ElleTroLibraryTests
    {
        [Fact]
        public void DisplayValueListFillsComboAndMapsBothWays()
        {
            DisplayValueList list = new DisplayValueList();
            list.Add("Footnote", "f");
            list.Add("Cross reference", "x");
            ComboBox combo = new ComboBox();
            list.AddToComboBox(combo);

            Assert.Equal(2, combo.Items.Count);
            Assert.Equal("Cross reference", combo.Items[1]);
            Assert.Equal("x", list.DisplayToValue("Cross reference"));
            Assert.Equal("Footnote", list.ValueToDisplay("f"));
            // A plain lookup of "fe" finds no value and gives -1. With a second argument of 0, the
            // same lookup gives index 0, the "f" entry added first.
            Assert.Equal(-1, list.LookupValueIndex("fe"));
            Assert.Equal(0, list.LookupValueIndex("fe", 0));
        }

        [Fact]
        public void GraphDropsDuplicateEdgesAndKillLowersLiveEdges()
        {
            Graph graph = new Graph();
            graph.AddEdge("a", "b");
            // The reverse edge b→a is dropped as a duplicate of a→b, so node "a" ends with two
            // edges, to b and to c, across three nodes.
            graph.AddEdge("b", "a");
            graph.AddEdge("a", "c");

            Assert.Equal(3, graph.NodeCount);
            Assert.Equal(2, graph["a"].LiveEdgeCount);
            Assert.Same(graph["b"], graph[graph.LookupNode("b").Id]);
            // After b is killed, a's edge list still has two entries but its live count falls to
            // one, because the edge to b no longer counts.
            graph["b"].Kill();
            Assert.False(graph["b"].Alive);
            Assert.Equal(1, graph["a"].LiveEdgeCount);
            Assert.Equal(2, graph["a"].Edges.Count);
        }

        [Fact]
        public void MatrixReaderReadsSparseCellsAndMissingFileGivesNull()
        {
            string path = Path.GetTempFileName();
            // The first line gives the size as rows,columns (2,3). Each later line is
            // row,column,value, and cells not listed stay 0, as m[1,1] shows.
            File.WriteAllText(path, "2,3\n0,2,1.5\n1,0,-2\n");
            double[,] m = MatrixReader.ReadDoubleMatrix(path);
            File.Delete(path);

            Assert.Equal(2, m.GetLength(0));
            Assert.Equal(3, m.GetLength(1));
            Assert.Equal(1.5, m[0, 2]);
            Assert.Equal(-2, m[1, 0]);
            Assert.Equal(0, m[1, 1]);
            // The file is already deleted here, so this second read shows that a missing file
            // gives null rather than an exception.
            Assert.Null(MatrixReader.ReadDoubleMatrix(path));
        }

        [Fact]
        public void PathUJoinsWithOneSeparatorAndCutsBeginningMiddleEnd()
        {
            // Slashes at the joins are merged, so "a/" + "/b" + "c" gives exactly one separator
            // between each pair of parts.
            Assert.Equal("a/b/c", PathU.Combine("a/", "/b", "c"));
            // For "a/b/c/d", Beginning is the first part, Ending is the last part, and Middle is
            // everything between them with its inner slash kept.
            Assert.Equal("a", PathU.Beginning("a/b/c/d"));
            Assert.Equal("b/c", PathU.Middle("a/b/c/d"));
            Assert.Equal("d", PathU.Ending("a/b/c/d"));
        }

        [Fact]
        public void TupleIsADictionaryKeyByItsItems()
        {
            Dictionary<ElleTro.Library.Tuple, string> map = new Dictionary<ElleTro.Library.Tuple, string>();
            map[new ElleTro.Library.Tuple("MAT", 1)] = "first";

            Assert.Equal("first", map[new ElleTro.Library.Tuple("MAT", 1)]);
            Assert.False(map.ContainsKey(new ElleTro.Library.Tuple("MAT", 2)));
            // Keys compare by their items and by how many there are: ("MAT",1) finds the entry,
            // but a different value or an extra item does not.
            Assert.False(map.ContainsKey(new ElleTro.Library.Tuple("MAT", 1, 0)));
        }

        [Fact]
        public void RegistryUStoresDefaultAndNamedValues()
        {
            // A fresh GUID under the test key gives each run its own empty registry key.
            string key = @"HKEY_LOCAL_MACHINE\SOFTWARE\ScrChecksTests\" + Guid.NewGuid().ToString("N");
            // A trailing backslash addresses the key's default value, which is null before
            // anything is set.
            Assert.Null(RegistryU.GetString(key + @"\"));

            RegistryU.SetVal(key + @"\", "/projects");
            RegistryU.SetVal(key + @"\Name", "someone");

            Assert.Equal("/projects", RegistryU.GetValIfExists(key + @"\"));
            Assert.Equal("someone", RegistryU.GetString(key + @"\Name"));
            Assert.Null(RegistryU.GetString(key + @"\Other"));
        }
    }
}
