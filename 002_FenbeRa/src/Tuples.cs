/// <summary>
/// Contracts for stepping through values: providers hand out sources that advance, expose a value
/// and commit; typed iterators can also rewind.
/// </summary>
internal interface IValueCollection<T> : IValueProvider
{
    IValueIterator<T> GetEnumerator();
}

internal interface IValueSource
{
    bool Advance();
    object GetValue();
    void Commit();
}

internal interface IValueProvider
{
    IValueSource GetValueSource();
}

internal interface IValueIterator<T> : IValueSource, IResettable
{
    new T GetValue();
}

internal interface IResettable
{
    void Rewind();
}
