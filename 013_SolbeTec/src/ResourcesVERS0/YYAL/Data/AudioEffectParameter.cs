/*
 * Describes one effect parameter with its numeric range and current value, storing every value as
 * a double whatever its declared type. The eValueType enum and its lookup table map the declared
 * CLR type to a serializable kind and back, and the As* methods convert the stored double back
 * out.
 */
using System.Runtime.Serialization;
using SolbeTec.Resources.YYAL.Enums;

namespace SolbeTec.Resources.YYAL.Data;

[DataContract]
public class AudioEffectParameter
{
    public enum eValueType {
        VALUE_FLOAT,
        VALUE_INT,
        VALUE_BOOL
    }

    private static Dictionary<eValueType, Type> ValueTypes = new Dictionary<eValueType, System.Type>() {
        {eValueType.VALUE_INT, typeof(int)},
        {eValueType.VALUE_FLOAT, typeof(float)},
        {eValueType.VALUE_BOOL, typeof(bool)}
    };

    /// <summary>
    /// Searches the table linearly. A type not in it, such as double, falls back to VALUE_FLOAT.
    /// </summary>
    private eValueType TypeToValueType(Type _type)
    {
        eValueType type = eValueType.VALUE_FLOAT;

        foreach (var effectpair in ValueTypes)
        {
            if (effectpair.Value == _type)
            {
                type = effectpair.Key;
                break;
            }
        }
        return type;
    }

    private Type ValueTypeToType(eValueType _type)
    {
        Type type;

        if (!ValueTypes.TryGetValue(_type, out type))
        {
            type = typeof(float);
        }

        return type;
    }

    public Type ActualValueType => ValueTypeToType(ValueType);

    [DataMember] public eAudioEffectType EffectType { get; set; }
    [DataMember] public string Name { get; set; }
    [DataMember] public eValueType ValueType { get; set; }
    [DataMember] public double MinValue { get; set; }
    [DataMember] public double MaxValue { get; set; }
    [DataMember] public double DefaultValue { get; set; }
    [DataMember] public double CurrentValue { get; set; }

    /// <summary>
    /// Creates an empty AudioEffectParameter;
    /// </summary>
    public AudioEffectParameter()
    {
        EffectType = eAudioEffectType.Invalid;
        Name = string.Empty;
        ValueType = TypeToValueType(typeof(float));
        MinValue = 0;
        MaxValue = 1;
        DefaultValue = 0;
        // The default range is 0 to 1, with the effect type left Invalid.
        CurrentValue = DefaultValue;
    }

    /// <summary>
    /// Creates a new AudioEffectParameter with all data specified.
    /// </summary>
    /// <param name="effectType"></param>
    /// <param name="name"></param>
    /// <param name="valueType"></param>
    /// <param name="minValue"></param>
    /// <param name="maxValue"></param>
    /// <param name="defaultValue"></param>
    public AudioEffectParameter(eAudioEffectType effectType, string name, Type valueType, double minValue, double maxValue, double defaultValue)
    {
        EffectType = effectType;
        Name = name;
        ValueType = TypeToValueType(valueType);
        MinValue = minValue;
        MaxValue = maxValue;
        DefaultValue = defaultValue;
        CurrentValue = defaultValue;
    }

    /// <summary>
    /// Creates a copy of the other AudioEffectParameter.
    /// </summary>
    /// <param name="other"></param>
    public AudioEffectParameter(AudioEffectParameter other)
    {
        EffectType = other.EffectType;
        Name = other.Name;
        ValueType = other.ValueType;
        MinValue = other.MinValue;
        MaxValue = other.MaxValue;
        DefaultValue = other.DefaultValue;
        CurrentValue = other.CurrentValue;
    }

    public float AsFloat()
    {
        return Convert.ToSingle(CurrentValue);
    }

    public bool AsBool()
    {
        // Any non-zero value gives true.
        return Convert.ToBoolean(CurrentValue);
    }

    public int AsInt()
    {
        // Convert.ToInt32 rounds half to even, so 2.5 gives 2 and 3.5 gives 4.
        return Convert.ToInt32(CurrentValue);
    }

    /// <summary>
    /// Converts through the declared kind, so an int parameter holding 7.0 returns a boxed int 7.
    /// </summary>
    public object AsValueType()
    {
        return Convert.ChangeType(CurrentValue, ValueTypeToType(ValueType));
    }

    public void SetValue(object val)
    {
        CurrentValue = Math.Clamp(Convert.ToDouble(val), MinValue, MaxValue);
    }
}
