/// <summary>
/// Stores up to 32 flags in one uint. Each bit argument, typically an enum value or integer, is
/// converted with Convert.ToInt32 and used as a shift count. ToString prints all 32 bits, padded
/// with leading zeros.
/// </summary>
public class BitField
{
  public uint value;

  public BitField()
  {
  }

  public void SetBit<B>(B bit)
  { 
    value |= 1u << System.Convert.ToInt32(bit);
  }
  
  public void UnsetBit<B>(B bit)
  {
    value &= ~(1u << System.Convert.ToInt32(bit));
  }

  public bool IsSetBit<B>(B bit)
  {
    return ((int) value & 1 << System.Convert.ToInt32(bit)) != 0;
  }

  public override string ToString()
  {
    return System.Convert.ToString(value, 2).PadLeft(32, '0');
  }
}
