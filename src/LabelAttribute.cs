using System;

// A display label for a serialized field in the inspector.
[AttributeUsage(AttributeTargets.Field)]
public class LabelAttribute : Attribute
{
    public readonly string label;

    public LabelAttribute(string label)
    {
        this.label = label;
    }
}
