/*
 * Keeps an undirected graph whose nodes get sequential ids in creation order, each optionally tied
 * to an item. The item indexer creates nodes on demand. Edges can be added by id or by item; they
 * are deduplicated through a table of normalized Edge keys and stored as neighbor lists on both
 * ends. Kill marks a node dead and lowers each neighbor's live count, but edges are never removed.
 */
using System;
using System.Collections;

namespace ElleTro.Library {
  /// <summary>
  /// A data structure which maintains a graph of nodes.
  /// Account for duplicate edges.
  /// Nodes are arranged by id.
  /// Optionally, each node can hold an externally managed object.
  /// </summary>
  public class Graph {
    /// <summary>
    /// A list of all the nodes.
    /// </summary>
    ArrayList         nodes;

    /// <summary>
    /// A list of all the unique edges.
    /// </summary>
    Hashtable         edges;

    /// <summary>
    /// Lets us find the node that goes with any item.
    /// </summary>
    Hashtable         itemToNode;

    /// <summary>
    /// A graph consists of a collection of nodes.
    /// </summary>
    public Graph() {
      nodes = new ArrayList();
      edges = new Hashtable();
      itemToNode = new Hashtable();
    }

    public Graph(int capacity) {
      nodes = new ArrayList(capacity);
      edges = new Hashtable(capacity);
      itemToNode = new Hashtable(capacity);
    }

    /// <summary>
    /// The number of nodes in the graph.
    /// </summary>
    public int NodeCount {
      get {
        return nodes.Count;
      }
    }

    /// <summary>
    /// Returns null for an unknown item instead of creating a node.
    /// </summary>
    public Node LookupNode(Object item) {
      return (Node)itemToNode[item];
    }

    /// <summary>
    /// Give the node based on its id.
    /// </summary>
    public Node this[int id] {
      get {
        return (Node)nodes[id];
      }
    }

    /// <summary>
    /// Give the node associated with item.
    /// </summary>
    public Node this[Object item] {
      // An unknown item gets a new node whose id is the current count, so the first three items
      // get ids 0, 1 and 2.
      get {
        Node node = (Node)itemToNode[item];
        if (node == null) {
          node = new Node(nodes.Count, item);
          nodes.Add(node);
          itemToNode[item] = node;
        }
        return node;
      }
    }

    /// <summary>
    /// Add the specified edge to the graph.
    /// </summary>
    /// <param name="id1">One end of the edge.</param>
    /// <param name="id2">The other end of the edge.</param>
    public void AddEdge(int id1, int id2) {
      // Ordering the ends makes (3,1) and (1,3) the same key, so the second call stops at the
      // Contains check.
      int a = id1 > id2 ? id2 : id1;
      int b = id1 > id2 ? id1 : id2;
      Edge e = new Edge(a, b);
      if (edges.Contains(e))
        return;
      edges.Add(e, e);
      // Int arguments pick the id indexer, so both nodes must already exist. When a equals b, the
      // node lists itself twice.
      Node node1 = this[a];
      Node node2 = this[b];
      if (node1.edges == null) node1.edges = new ArrayList(3);
      node1.edges.Add(node2);
      // Only neighbors alive at this moment are counted; a link to a dead node adds nothing.
      node1.liveEdgeCount += node2.Alive ? 1 : 0;
      if (node2.edges == null) node2.edges = new ArrayList(3);
      node2.edges.Add(node1);
      node2.liveEdgeCount += node1.Alive ? 1 : 0;
    }

    /// <summary>
    /// Add an edge based on the items associated with the ends.
    /// </summary>
    public void AddEdge(Object item1, Object item2) {
      // The item indexer creates any missing node before the id overload needs it.
      AddEdge(this[item1].Id, this[item2].Id);
    }

    /// <summary>
    /// This node acts like a handle onto a node.
    /// </summary>
    public sealed class Node {
      /// <summary>
      /// The numeric identifier of the node withing the owning graph.
      /// These is a nice index into an array for getting results
      /// out of an algorithm run on the graph.
      /// </summary>
      public readonly int Id;

      /// <summary>
      /// A place for us to hang items on.
      /// </summary>
      public readonly Object Item;

      /// <summary>
      /// The nodes the this node links to.
      /// </summary>
      internal ArrayList edges;

      /// <summary>
      /// This node may be marked as alive or dead;
      /// </summary>
      public bool alive;

      /// <summary>
      /// The number of links to live nodes.
      /// </summary>
      public int liveEdgeCount;

      internal Node(int id, Object item) {
        Id = id;
        Item = item;
        alive = true;
        liveEdgeCount = 0;
      }

      /// <summary>
      /// Without edges a fresh empty list comes back on each call, so adding to it links nothing.
      /// </summary>
      public ArrayList Edges {
        get {
          if (edges == null)
            return new ArrayList();
          else
            return this.edges;
        }
      }

      public bool Alive {
        get {
          return alive;
        }
      }

      public int LiveEdgeCount { 
        get {
          return this.liveEdgeCount;
        }
      }

      /// <summary>
      /// Marks a node as dead.
      /// </summary>
      public void Kill() {
        // A repeated Kill stops here, so neighbors lose one count only once; the node's own count
        // is kept.
        if (!alive) return;
        if (edges != null) {
          foreach (Node node in edges) {
            node.liveEdgeCount -= 1;
          }
        }
        alive = false;
      }
    }

    /// <summary>
    /// This class represents an edge.
    /// Make sure that A is always smaller than B to avoid duplicates.
    /// </summary>
    private class Edge {
      public int A;

      public int B;

      public Edge(int a, int b) {
        this.A = a; this.B = b; 
      }

      public override bool Equals(object obj) {
        if (obj == null)
          return false;
        if (!(obj is Edge))
          return false;
        Edge other = (Edge)obj;
        return other.A == A && other.B == B;
      }

      public override int GetHashCode() {
        // Puts A in the high bits and B in the low bits, so (1,2) gives 65538. For ids of 65536 or
        // more the bits overlap and keys may collide, but Equals still keeps them apart.
        return (A << 16) | B;
      }
    }
  }
}
