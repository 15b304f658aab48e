/*
 * Helpers for arrays and byte sequences: copying a window out of an array or list, splitting a
 * sequence into fixed-size pieces, and an XOR checksum over a framed byte message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace Valnotia.Net.Framework.Extensions;

public static class ArrayExtensions
{
	/// <summary>
	/// Skip and Take clamp the window, so an offset past the end gives an empty copy and an
	/// oversized length stops at the last element.
	/// </summary>
	public static T[] SubArray<T>(this T[] array, int offset, int length)
	{
		return array
			.Skip(offset)
			.Take(length)
			.ToArray();
	}
	public static List<T> SubArray<T>(this List<T> array, int offset, int length)
	{
		return array
			.Skip(offset)
			.Take(length)
			.ToList();
	}

	public static IEnumerable<IEnumerable<T>> ToChunk<T>(this IEnumerable<T> enumerable, int size)
	{
		for (int i = 0; i < (enumerable.Count() + size - 1) / size; i++)
		{
			yield return enumerable.Skip(i * size).Take(size);
		}
	}
	/// <summary>
	/// XORs every byte after index 0, which is the STX and is left out; an empty or one-byte input
	/// gives 0.
	/// </summary>
	public static byte CalculateChecksumSkipSTX(this IEnumerable<byte> inputArray)
	{
		byte checkSum = 0;

		for (int i = 1; i < inputArray.Count(); i++)
		{
			byte b = inputArray.ElementAt(i);
			// A 0x10 byte escapes the next one: the escape is not XORed, and the following byte
			// enters with its top bit cleared, so 0x10 0x83 contributes 0x03.
			if (b == 0x10)
			{

				i++;
				b = inputArray.ElementAt(i);
				b &= 0x7F;
			}
			checkSum ^= b;
		}

		return checkSum;
	}
}
