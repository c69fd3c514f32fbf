/*
 * Deep-clones an object by serializing it to memory with BinaryFormatter and reading it back, so
 * the whole object graph must be serializable.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace PELBEVAN.Utilities.DeepCopy
{
	public static class DeepCopy
	{
		public static T CloneDeep<T>(this T target)
		{
			using (var ms = new MemoryStream())
			{
				var formatter = new BinaryFormatter();

				formatter.Serialize(ms, target);
				ms.Position = 0;

				return (T)formatter.Deserialize(ms);
			}
		}
	}
}
