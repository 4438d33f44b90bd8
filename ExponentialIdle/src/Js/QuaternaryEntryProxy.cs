/*
 * Gives scripts a name and value pair whose properties read and write straight through to a
 * wrapped QuaternaryEntry.
 */
namespace ExponentialIdle.Js;

internal class QuaternaryEntryProxy
{
    private QuaternaryEntry _value;

    public string name
    {
        get => _value.Name;
        set => _value.Name = value;
    }

    public string value
    {
        get => _value.Value;
        set => _value.Value = value;
    }

    /// <summary>
    /// Public so scripts can build entries through the QuaternaryEntry type reference registered in
    /// ServiceCreator.
    /// </summary>
    public QuaternaryEntryProxy(string name, string value)
    {
        _value = new QuaternaryEntry(name, value);
    }
}
