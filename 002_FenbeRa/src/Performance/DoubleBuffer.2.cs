namespace FenbeRa.Performance;

/// <summary>
/// Two slots passed between one writer and one reader; state changes use no locking.
/// </summary>
public class DoubleBuffer<T> where T : class, new()
{

    //разделяемый буфер
    private T[] buffers;
    private enum BufferState
    {
        Empty,     //буферне не занят
        Written,   //в буфере есть данные
        Writing,   //в буфер пишет отрисовка
        Reading    //из буфера читает основная программа
    }

    //0 - empty
    //1 - written
    //2 - writing
    //3 - reading
    private BufferState[] swState = new BufferState[2];

    //для уменьшения количества проверок индексы запоминаю
    private int writingIndex = -1;
    private int readingIndex = -1;

    public DoubleBuffer()
    {

        // Both buffers are created up front and reused, so callers must overwrite all content.
        buffers = new T[2] { new T() , new T() };
    }
    public T GetReadBuffer()
    {
        for(int i=0;i<swState.Length;i++)
        {
            if (swState[i] == BufferState.Written)
            {
                swState[i] = BufferState.Reading;
                readingIndex = i;
                return buffers[i];
            }
        }
        // Null means no finished frame is waiting.
        return null;
    }
    public void EndReading()
    {
        // Must follow a successful GetReadBuffer; otherwise readingIndex is -1 and indexing
        // throws.
        swState[readingIndex] = BufferState.Empty;
        readingIndex = -1;
    }

    /// <summary>
    /// Получить доступ на запись в буфер.
    /// </summary>
    /// <returns>Указатель на буфер</returns>
    public T GetWriteBuffer()
    {
        for (int i = 0; i < swState.Length; i++)
        {
            if (swState[i] == BufferState.Empty)
            {
                swState[i] = BufferState.Writing;
                writingIndex = i;
                return buffers[i];
            }
        }
        // Null when no slot is free, e.g. one being read and one written.
        return null;
    }
    public void EndWriting()
    {
        //ставим буфер, который был записан
        swState[writingIndex] = BufferState.Written;
        //второй буфер (или один) пустые и их сбрасываем
        int secondBuferIndex = writingIndex + 1;
        if (secondBuferIndex >= swState.Length) secondBuferIndex = 0;

        // An older unread frame is dropped so the reader always gets the newest one.
        if (swState[secondBuferIndex] == BufferState.Written)
        {
            swState[secondBuferIndex] = BufferState.Empty;
        }

        writingIndex = -1;
    }
}
