/*
 * Value kinds from Void to Var; Count, placed last, equals their number, eight.
 */
namespace TorsaLia
{
    public enum ValueType
    {
        Void,
        Bool,
        Int,
        Float,
        String,
        Object,
        Array,
        Var,
        Count,
    }
}
