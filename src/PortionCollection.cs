using System;
using System.Collections;
using Aspose.Slides;

namespace ZENMEREX.XSight.Converters
{
	/// <summary>
	/// Collection class for Aspose Portion class
	/// </summary>
    [CLSCompliant(false)]
    public class PortionCollection : CollectionBase, ICloneable
    {
		/// <summary>
		/// default constructor
		/// </summary>
        public PortionCollection()
        {
        }

		/// <summary>
		/// Gets or sets the value at the specified index.
		/// </summary>
		/// <param name="index"></param>
		/// <returns>Portion</returns>
		public virtual Portion this[int index] 
		{
			// The cast throws InvalidCastException if a non-Portion entry reached the list through
			// the untyped IList view of CollectionBase.
			get { return (Portion) List[index]; }
			set { List[index] = value; }
		}

		/// <summary>
		/// Copies the entire Collection to a compatible one-dimensional <see cref="Array"/>, starting at
		/// the specified index of the target array.
		/// </summary>
		/// <param name="array">The one-dimensional <see cref="Array"/> that is the destination of the elements copied from Collection. The Array must have zero-based indexing.</param>
		/// <param name="index">The zero-based index in array at which copying begins.</param> 
		public void CopyTo(Portion[] array, int index)
		{
			((ICollection)this).CopyTo(array, index);
		}

		/// <summary>
		/// Adds an object to the end of the Collection.
		/// </summary>
		/// <param name="element">The <see cref="Portion"/> to be added to the end of the Collection.</param>
		/// <returns>The Collection index at which the value as been added.</returns>
		public int Add(Portion element)
		{
			// Goes through List so CollectionBase's OnInsert and OnValidate hooks run; null is
			// accepted and duplicates are kept, each getting its own index.
			return List.Add(element);
		}

		/// <summary>
		/// Searches for the specified element and returns its zero-based index in the Collection.
		/// </summary>
		/// <param name="element">The <see cref="Portion"/> to locate in the Collection.</param>
		/// <returns>int</returns>
		public int IndexOf(Portion element)
		{
			// Matches with Equals and returns -1 when the portion is absent.
			return List.IndexOf(element);
		}

		/// <summary>
		/// Inserts an element into the Collection at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index at which the value should be inserted.</param>
		/// <param name="element">The <see cref="Portion"/> to insert.</param>
		public void Insert(int index, Portion element)
		{
			// An index equal to Count appends; anything outside 0..Count throws
			// ArgumentOutOfRangeException.
			List.Insert(index, element);
		}

		/// <summary>
		/// Removes the first occurrence of a specific object from the Collection.
		/// </summary>
		/// <param name="element">The <see cref="Portion"/> to remove from the Collection.</param>
		public void Remove(Portion element)
		{
			// Removes only the first matching entry, and throws ArgumentException if the portion
			// is not present.
			List.Remove(element);
		}

		/// <summary>
		/// Determines whether an element is in the Collection.
		/// </summary>
		/// <param name="element">The <see cref="Portion"/> to locate in the Collection.</param>
		/// <returns>true if value is found in the Collection; otherwise, false.</returns>
		public bool Contains(Portion element)
		{
			return List.Contains(element);
		}

		/// <summary>
		/// Creates a shallow copy of the collection.
		/// </summary>
		/// <return>Returns a new Collection with a shallow copy of collection</return>
		public object Clone()
		{
			//Creates a new object
			PortionCollection newColl = new PortionCollection();

			//Copies all the elements
			foreach (Portion o in this)
			{
				// Adds the same Portion references, so changes to a portion show through both
				// collections; only the list itself is new.
				newColl.Add(o);
			}

			//return the new cloned object
			return newColl;
		}
    }
}
