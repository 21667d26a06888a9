using System;

namespace FenbeRa.Performance
{
    /// <summary>
    /// DoubleBuffer is an concurrent helper class that helps solve the problem of a writer producing
    /// data faster than a reader can consume it.  An instance of DoubleBuffer offers two buffers.  The 
    /// writer can write to one buffer and switch immediately to a second buffer if the reader is still
    /// reading.  The reader can read from a buffer if a buffer has been completely written and if the 
    /// reader is ready to read a new buffer.  
    /// 
    /// The class relies on the underlying thread scheduler preempting the running thread, so the time
    /// between the buffer reading and the buffer writing threads might vary.  Possible race conditions
    /// could include data that is written but not completely read, and variables like frame timers
    /// produced by the buffering system might not be in sync - for example, when the buffer switches,
    /// the producer thread might be aware of some information that the consumer thread might not until
    /// the next buffer switch.
    /// 
    /// The buffers are generic and usable for any data type, but it is advised that the GetReadBuffer
    /// and GetWriteBuffer methods do not create extra objects - for example, creation of new objects
    /// like a Bitmap must be done once during writer thread's initialization, and then the writer
    /// and reader threads should use the Graphics.CopyFromScreen method and Graphics.DrawImage methods
    /// to interact with the buffers and not create new objects.
    /// </summary>
    /// <typeparam name="T">Buffer element type</typeparam>
    public class DoubleBuffer<T> where T: class, new()
    {
        /// <summary>
        /// Empty must stay the first member. The new state array starts at zero, and that is what
        /// makes both buffers Empty.
        /// </summary>
        private enum bufferState { Empty, Ready, WriteInProgress, ReadInProgress, Retain }

        private T[] buffers; //Create 2 buffers (of type T).
        private bufferState[] bufferStates = new bufferState[2];

        //Write index [0, 1] pointing to the current buffer being written.
        private int writeIndex = -1;

        //Read index [0, 1] pointing to the current buffer being read.
        private int readIndex = -1;

        /// <summary>
        /// Make a new DoubleBuffer, choosing the type using template parameters.
        /// </summary>
        public DoubleBuffer()
        {
            // Both buffers are created once here and handed out repeatedly. Callers fill and reuse
            // them rather than replacing them.
            buffers = new T[2] { new T(), new T() };
        }

        /// <summary>
        /// Get a buffer for reading.  Use this to find out if there are data
        /// readily available to process.  Returns null if no buffer is ready.
        /// </summary>
        public T? GetReadBuffer()
        {
            //Look for a buffer that is ready.
            for (int i = 0; i < bufferStates.Length; i++)
            {
                if (bufferStates[i] == bufferState.Ready)
                {
                    // Only one read index is kept, so each non-null result needs an EndReading
                    // before the next read.
                    bufferStates[i] = bufferState.ReadInProgress;

                    readIndex = i;

                    //Read may begin after READY is set and then READ state is set.
                    //Write may begin after READY is set, READ state is set and may end after the READ state is set and
                    //EmptyState is set.
                    return buffers[i];
                }
            }

            //Nothing found.
            return null;
        }


        /// <summary>
        /// Indicate that reading is completed for this buffer.
        /// </summary>
        public void EndReading()
        {
            // Call this only after a non-null GetReadBuffer. With readIndex at -1, this indexing
            // throws IndexOutOfRangeException.
            bufferStates[readIndex] = bufferState.Empty;
            readIndex = -1;
        }

        /// <summary>
        /// Get a buffer for writing - find the first empty one and return
        /// it if possible.
        /// </summary>
        public T? GetWriteBuffer()
        {
            for (int i = 0; i < bufferStates.Length; i++)
            {
                // A buffer that is Ready or being read is never handed out. This therefore returns
                // null while one buffer is being read and the other waits unread.
                if (bufferStates[i] == bufferState.Empty)
                {
                    bufferStates[i] = bufferState.WriteInProgress;

                    writeIndex = i;

                    return buffers[i];
                }
            }

            //Nothing found.
            return null;
        }

        /// <summary>
        /// Indicate that writing to a buffer is complete.  If the other buffer is still
        /// ready and unread, it is discarded.
        /// </summary>
        public void EndWriting()
        {
            // Call this only after a non-null GetWriteBuffer. With writeIndex at -1, this indexing
            // throws.
            bufferStates[writeIndex] = bufferState.Ready;

            int index = (writeIndex + 1) % 2;

            // Dropping the older unread frame means the reader always receives the newest one. A
            // buffer that is already being read keeps its state.
            if (bufferStates[index] == bufferState.Ready)
            {
                bufferStates[index] = bufferState.Empty;
            }

            writeIndex = -1;
        }
    }
}
