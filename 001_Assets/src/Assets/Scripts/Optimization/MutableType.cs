// The kind of change a mutable material is made for (named after the render key shader property it sets).
public enum MutableType
{
    Default,
}
