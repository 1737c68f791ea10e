/*
 * Tests that PortionCollection and PlaceholderDetailCollection act as ordered lists whose Clone
 * copies the list but not its items. Both tests run the same steps: they add, insert and look up
 * items, clone the collection, then change the original and copy the clone into an array.
 */
using Aspose.Slides;
using Xunit;

namespace ZENMEREX.XSight.Converters.Tests
{
	public class CollectionTests
	{
		[Fact]
		public void PortionCollectionKeepsItsOrderAndClonesShallowly()
		{
			Portion first = new Portion(), second = new Portion(), third = new Portion();
			PortionCollection portions = new PortionCollection();
			Assert.Equal(0, portions.Add(first));
			Assert.Equal(1, portions.Add(third));
			// Inserting at index 1 moves third from index 1 to index 2, which the next two asserts
			// check.
			portions.Insert(1, second);
			Assert.Equal(1, portions.IndexOf(second));
			Assert.Same(third, portions[2]);

			// The clone keeps first after the original drops it, but it holds the same instances,
			// as Assert.Same shows.
			PortionCollection clone = (PortionCollection)portions.Clone();
			portions.Remove(first);
			Assert.False(portions.Contains(first));
			Assert.True(clone.Contains(first));
			Assert.Same(second, clone[1]);

			Portion[] copy = new Portion[4];
			// The offset of 1 leaves slot 0 of the four-slot array null, so the three items fill
			// slots 1 to 3.
			clone.CopyTo(copy, 1);
			Assert.Equal(new[] { null, first, second, third }, copy);
		}

		[Fact]
		public void PlaceholderDetailCollectionKeepsItsOrderAndClonesShallowly()
		{
			PlaceholderDetail first = new PlaceholderDetail(), second = new PlaceholderDetail(), third = new PlaceholderDetail();
			PlaceholderDetailCollection details = new PlaceholderDetailCollection();
			Assert.Equal(0, details.Add(first));
			Assert.Equal(1, details.Add(third));
			details.Insert(1, second);
			Assert.Equal(1, details.IndexOf(second));
			Assert.Same(third, details[2]);

			PlaceholderDetailCollection clone = (PlaceholderDetailCollection)details.Clone();
			details.Remove(first);
			Assert.False(details.Contains(first));
			Assert.True(clone.Contains(first));

			PlaceholderDetail[] copy = new PlaceholderDetail[4];
			clone.CopyTo(copy, 1);
			Assert.Equal(new[] { null, first, second, third }, copy);
		}
	}
}
