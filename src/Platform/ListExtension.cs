/*
 * Shuffles lists in place and makes new seeds. Each Shuffle call builds a fresh
 * Random(RandomSeed), so the same seed and list give the same order every time.
 */
using System;
using System.Collections.Generic;

public static class ListExtensions
{
    public static int RandomSeed = 0;
    private const int TIMES_THRU_LIST = 5;
    private const int MAX_RANDOM_SEED = 100000000;

    public static void Shuffle<T>(this IList<T> list)
    {
        Random rng = new Random(RandomSeed);

        // Five passes, and each pass swaps every position with a random one.
        for (int i = 0; i < TIMES_THRU_LIST; i++)
        {
            int n = list.Count;
            for (int j = 0; j < n; j++)
            {
                int k = rng.Next(n);
                T value = list[k];
                list[k] = list[j];
                list[j] = value;
            }
        }
    }

    public static int GetRandomSeed()
    {
        Random rndSeed = new Random();
        // The seed falls in 0 to 99,999,999.
        return rndSeed.Next(MAX_RANDOM_SEED);
    }
}
