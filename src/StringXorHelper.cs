/// <summary>
/// XORs every character with the key's low 16 bits and returns a new string, so applying the same
/// key again restores the input.
/// </summary>
internal sealed class StringXorHelper
{
	public static string XorChars(string value, int key)
	{
		char[] array = value.ToCharArray();
		for (int i = array.Length; --i >= 0; )
		{
			array[i] ^= (char)key;
		}
		return new string(array);
	}
}
