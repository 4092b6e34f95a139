/*
 * Doubly linked list of key/value nodes kept in ascending key order with no duplicate keys. Add
 * walks back from Tail, so a key newer than all others costs one comparison. Trim drops the oldest
 * nodes from the head, and enumeration yields the nodes themselves from head to tail.
 */
using System;
using System.Collections.Generic;

namespace ViewProp
{
  public class SortedLinkedList<K, V> : System.Collections.IEnumerable where K : IComparable
  {
    public SortedLinkedListNode<K, V> Head { get; set; }
    public SortedLinkedListNode<K, V> Tail { get; set; }

    private void AddEnd(SortedLinkedListNode<K, V> node)
    {
      if (Head == null)
      {
        Head = node;
        Tail = node;
      }
      else
      {
        node.Prev = Tail;
        node.Next = null;

        Tail.Next = node;
        Tail = node;
      }
    }

    public bool Add(K key, V value)
    {
      if (Head == null)
      {
        SortedLinkedListNode<K, V> newNode = new SortedLinkedListNode<K, V>();
        newNode.Key = key;
        newNode.Value = value;
        AddEnd(newNode);
      }
      else
      {
        SortedLinkedListNode<K,V> cur;

        // Stops at the last node whose key is not greater than the new one. E.g. with keys 10, 20,
        // 30: Add(25) stops at 20 and inserts after it, Add(5) runs past the head and becomes the
        // new Head, and Add(20) stops on 20 and overwrites it.
        for (cur = Tail; cur != null && cur.Key.CompareTo(key) > 0; cur = cur.Prev)
        {
        }

        if (cur == null) // we hit the start - and didn't find it!
        {
          SortedLinkedListNode<K, V> newNode = new SortedLinkedListNode<K, V>();
          newNode.Key = key;
          newNode.Value = value;
          newNode.Next = Head;
          newNode.Prev = null;
          Head.Prev = newNode;
          Head = newNode;
        }
        else
        {
          if (cur.Key.CompareTo(key) == 0) // we found a time match - just adjust the value
          {
            cur.Value = value;
            // False tells callers that no node was added, only a value replaced.
            return false;
          }
          else // we went past it - patch it in
          {
            SortedLinkedListNode<K, V> newNode = new SortedLinkedListNode<K, V>();
            newNode.Key = key;
            newNode.Value = value;

            if (cur.Next == null)
            {
              // we hit the end - just use the add at end function
              AddEnd(newNode);
            }
            else
            {
              cur.Next.Prev = newNode;
              newNode.Next = cur.Next;
              newNode.Prev = cur;
              cur.Next = newNode;
            }
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Remove all the earliest nodes up to the lowest
    /// </summary>
    /// <param name="lowest"></param>
    public void Trim(K lowest)
    {
      // Removes every node with a key below lowest, while a node equal to lowest stays. E.g. keys
      // 1, 2, 3, 5 trimmed at 3 leave 3 and 5; trimmed at 6 they leave an empty list.
      if (Head != null && Head.Key.CompareTo(lowest) < 0) // efficiency test
      {
        SortedLinkedListNode<K, V> cur;

        // Starts after Head, which the test above already found to be below lowest.
        for (cur = Head.Next; cur != null && cur.Key.CompareTo(lowest) < 0; cur = cur.Next)
        {
        }

        if (cur == null) // trimmed to the end!
        {
          Head = null;
          Tail = null;
        }
        else
        {
          Head = cur;
          cur.Prev = null;
        }
      }
    }

    public IEnumerator<SortedLinkedListNode<K, V>> GetEnumerator()
    {
      if (Head != null)
      {
        for (SortedLinkedListNode<K, V> node = Head; node != null; node = node.Next)
        {
          yield return node;
        }
      }
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }

  public class SortedLinkedListNode<K, V>
  {
    public SortedLinkedListNode<K, V> Prev { get; set; }
    public SortedLinkedListNode<K, V> Next { get; set; }
    public K Key { get; set; }
    public V Value { get; set; }
  }
}
