/*
 * Value kinds an object property can hold, numbered 0 to 7 in order.
 */
namespace SolbeTec.MVCFormat
{
    public enum eObjectPropertyType
    {
        Real,
        Integer,
        String,
        Boolean,
        Expression,
        Resource,
        List,
        Color
    }
}
