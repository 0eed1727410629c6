/*
 * Mutation contract for collections: create a new item, remove by item, index or range, or clear;
 * it does not itself extend IDorvetecCollection.
 */
namespace GalteZa
{
	public interface IMutableDorvetecCollection<T>
	{
		T Create();
		bool Remove(T item);
		void RemoveAt(int index);
		void RemoveRange(int index, int count);
		void Clear();
	}
}
