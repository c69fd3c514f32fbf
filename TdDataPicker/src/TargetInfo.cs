/*
 * Row model for a save-target grid: wraps an IDataFile, carrying a selection flag, a Comment kept
 * two-way in step with the file's comment, and descriptive fields filled in by its creator.
 */
using System;
using Reactive.Bindings.Extensions;
using Reactive.Bindings;
using PELBEVAN.TD;

namespace TdDataPicker
{
    public class TargetInfo
    {
        public ReactiveProperty<bool> IsSelected { get; } = new ReactiveProperty<bool>();

        private IDataFile iDataFile;

        public TargetInfo(IDataFile iDataFile)
        {
            this.iDataFile = iDataFile;

            // Edits from the grid reach the file at once; changes made on the file reach the grid
            // only if it raises PropertyChanged.
            this.Comment = this.iDataFile
                                .ToReactivePropertyAsSynchronized(x => x.Comment);
        }

        public DataType Type { get; set; }

        public string Label { get; set; }

        public string Id { get; set; }

        public string FileName { get; set; }

        public DateTime TimeStamp { get; set; }

        public ReactiveProperty<string> Comment { get; }

    }
}
