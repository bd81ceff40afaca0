/// <summary>
/// Immutable boolean wrapper with value equality, used as the options value of GridKey&lt;Flag&gt;
/// in EntityGrid. Set and Unset are the true and false instances, and ToString returns the bool's
/// text.
/// </summary>
internal struct Flag : System.IEquatable<Flag>
{
	public bool Value { get; }

	public Flag(bool value)
	{
		Value = value;
	}

	public bool Equals(Flag other)
	{
		return other.Value == Value;
	}

	public override bool Equals(object other)
	{
		if (other is Flag)
		{
			Flag other2 = (Flag)other;
			return Equals(other2);
		}

		return false;
	}

	public override int GetHashCode()
	{
		return Value.GetHashCode();
	}

	public override string ToString()
	{
		return Value.ToString();
	}

	public static bool operator ==(Flag left, Flag right)
	{
		return left.Equals(right);
	}

	public static bool operator !=(Flag left, Flag right)
	{
		return !(left == right);
	}

	public static readonly Flag Set = new Flag(true);

	public static readonly Flag Unset = new Flag(false);
}
