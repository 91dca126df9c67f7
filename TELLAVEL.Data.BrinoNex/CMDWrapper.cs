namespace TELLAVEL.Data.BrinoNex
{
    using System;

    /// <summary>
    /// The native state of a command: its statement handles and the buffers bound to them.
    /// </summary>
    internal sealed class CMDWrapper
    {
        internal IntPtr _stmt;
        internal IntPtr _keyinfostmt;
        internal CNativeBuffer _dataReaderBuf;
        internal CNativeBuffer[] _paramValueBuffers;
        internal CNativeBuffer[] _paramLenIndBuffers;
        internal CNativeBuffer _paramRowBindingBuffer;
        internal CNativeBuffer _paramRowStatusBuffer;
        internal IfxConnection _connection;
        internal string _cmdText;
        internal bool isDisposed;

        /// <summary>
        /// Frees the statement handles; with disposing, the buffers too.
        /// </summary>
        internal void DismissStatement(bool disposing)
        {
            FreeStatement(ref _stmt);
            FreeStatement(ref _keyinfostmt);
            if (disposing)
            {
                Dispose(ref _dataReaderBuf);
                Dispose(ref _paramRowBindingBuffer);
                Dispose(ref _paramRowStatusBuffer);
                DisposeParameterBuffers();
                isDisposed = true;
            }
        }

        static void FreeStatement(ref IntPtr stmt)
        {
            if (IntPtr.Zero != stmt)
            {
                UnsafeNativeMethods.Ifx32.SQLFreeHandle(Ifx32.SQL_HANDLE.STMT, stmt);
                stmt = IntPtr.Zero;
            }
        }

        static void Dispose(ref CNativeBuffer buffer)
        {
            if (null != buffer)
            {
                buffer.Dispose();
                buffer = null;
            }
        }

        void DisposeParameterBuffers()
        {
            for (int i = 0; null != _paramValueBuffers && i < _paramValueBuffers.Length; i++)
            {
                _paramValueBuffers[i].Dispose();
                _paramLenIndBuffers[i].Dispose();
            }
            _paramValueBuffers = null;
            _paramLenIndBuffers = null;
        }

        /// <summary>
        /// One value buffer, grown by the parameter as its value needs, and one length/indicator
        /// buffer for each parameter.
        /// </summary>
        internal void ReAllocParameterBuffers(int count)
        {
            if (null != _paramValueBuffers && _paramValueBuffers.Length == count)
            {
                return;
            }
            DisposeParameterBuffers();
            _paramValueBuffers = new CNativeBuffer[count];
            _paramLenIndBuffers = new CNativeBuffer[count];
            for (int i = 0; i < count; i++)
            {
                _paramValueBuffers[i] = new CNativeBuffer(IntPtr.Size);
                _paramLenIndBuffers[i] = new CNativeBuffer(IntPtr.Size);
            }
        }

        /// <summary>
        /// The row-wise parameter array of a batch insert, and one 16-bit status for each row.
        /// </summary>
        internal void AllocParamRowBindingBuffers(int rowSize, int arraySize)
        {
            Dispose(ref _paramRowBindingBuffer);
            Dispose(ref _paramRowStatusBuffer);
            _paramRowBindingBuffer = new CNativeBuffer(rowSize * arraySize);
            _paramRowStatusBuffer = new CNativeBuffer(2 * arraySize);
        }
    }
}
