/*
 * Contract for a savable data file with a comment and file name, raising property-change
 * notifications.
 */
using System.ComponentModel;

namespace PELBEVAN.TD
{
	public interface IDataFile : INotifyPropertyChanged
	{
		void Save( string filePath );
		string Comment { get; set; }
		string FileName { get; set; }
	}
}
