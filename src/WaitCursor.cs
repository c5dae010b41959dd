using System;
using System.Windows.Forms;

namespace CalvaRo
{
    /// <summary>
    /// Shows the wait cursor until it is disposed, then restores the previous cursor.
    /// </summary>
    internal sealed class WaitCursor : IDisposable
    {
        private readonly Cursor previousCursor;

        public WaitCursor()
        {
            this.previousCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
        }

        public void Dispose()
        {
            Cursor.Current = this.previousCursor;
        }
    }
}
