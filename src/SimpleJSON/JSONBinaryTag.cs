/*
 * Explicit tag numbers 1 to 11 for node and value kinds in binary JSON data.
 */
namespace SimpleJSON
{
    public enum JSONBinaryTag
    {
        Array = 1,
        Class = 2,
        Value = 3,
        IntValue = 4,
        DoubleValue = 5,
        BoolValue = 6,
        FloatValue = 7,
        UIntValue = 8,
        UShortValue = 9,
        ShortValue = 10,
        ByteValue = 11
    }
}
