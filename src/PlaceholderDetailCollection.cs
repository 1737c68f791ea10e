namespace ZENMEREX.XSight.Converters
{
  using System;
  using System.Collections;

  [CLSCompliant(false)]
  public class PlaceholderDetailCollection : CollectionBase, ICloneable
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public PlaceholderDetailCollection()
    {
    }


    public virtual PlaceholderDetail this[int index]
    {
      get { return (PlaceholderDetail) this.List[index]; }
      set { this.List[index] = value; }
    }

    public void CopyTo(PlaceholderDetail[] array, int index)
    {
      ((ICollection) this).CopyTo(array, index);
    }

    /// <summary>
    /// Adds an element into the list.
    /// </summary>
    public int Add(PlaceholderDetail element)
    {
      // Returns the index where the element was stored.
      return this.List.Add(element);
    }

    /// <summary>
    /// Finds the location/indeX of the desired element
    /// </summary>
    public int IndexOf(PlaceholderDetail element)
    {
      // Matches with Equals and returns -1 when the element is absent.
      return this.List.IndexOf(element);
    }

    /// <summary>
    /// Put an element into a specific location.
    /// </summary>
    public void Insert(int index, PlaceholderDetail element)
    {
      this.List.Insert(index, element);
    }

    /// <summary>
    /// Removes an element from the list.
    /// </summary>
    public void Remove(PlaceholderDetail element)
    {
      // Does nothing if the element is not in the list.
      this.List.Remove(element);
    }

    /// <summary>
    /// Is the element already in the list?
    /// </summary>
    public bool Contains(PlaceholderDetail element)
    {
      return this.List.Contains(element);
    }

    /// <summary>
    /// Shallow copy: both lists hold the same PlaceholderDetail objects, so editing an item shows
    /// in both; only adding or removing stays separate.
    /// </summary>
    public object Clone()
    {
      PlaceholderDetailCollection newInstance = new PlaceholderDetailCollection();
      foreach (PlaceholderDetail item in this)
      {
        newInstance.Add(item);
      }
      return newInstance;
    }
  }
}
