using System;

public static class ArrayExtensions
{
    private static readonly Random random = new Random();

    /// <summary>
    /// One element of the array, chosen at random.
    /// </summary>
    public static T RandomItem<T>(this T[] array)
    {
        return array[random.Next(array.Length)];
    }
}
