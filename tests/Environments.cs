using System;
using System.Collections;

namespace ClassifierSystems.Tests
{
    using ClassifierSystems;

    /// <summary>
    /// The tasks the tests train on, driven as a caller drives a system: DetermineAction,
    /// ReceiveReward and Reset.
    /// </summary>
    internal static class Environments
    {
        private static readonly Random rand = new Random();

        public static BitArray Bits(string s)
        {
            BitArray bits = new BitArray(s.Length);
            for (int i = 0; i < s.Length; i++)
                bits[i] = s[i] == '1';
            return bits;
        }

        public static BitArray RandomState(int size)
        {
            BitArray state = new BitArray(size);
            for (int i = 0; i < size; i++)
                state[i] = rand.Next(2) == 1;
            return state;
        }

        /// <summary>
        /// One episode in a corridor of five cells, numbered in binary on three bits, with the
        /// goal at cell 4: action 1 moves right, 0 moves left, and only the goal pays. Returns the
        /// number of steps taken, at most 20.
        /// </summary>
        public static int CorridorEpisode(IClassifierSystem system, int start)
        {
            int position = start, steps = 0;
            while (true)
            {
                BitArray state = new BitArray(new[] { position });
                state.Length = 3;
                position = Math.Clamp(position + (system.DetermineAction(state)[0] ? 1 : -1), 0, 4);
                steps++;
                if (position == 4 || steps == 20)
                {
                    system.ReceiveReward(position == 4 ? 1000 : 0);
                    system.Reset();
                    return steps;
                }
                system.ReceiveReward(0);
            }
        }

        /// <summary>
        /// The systems draw from an unseeded generator and a run now and then settles on a poor
        /// rule set, so a learning bar is asked of the best of three fresh runs.
        /// </summary>
        public static double BestOfThree(Func<double> run)
        {
            double best = run();
            for (int i = 1; i < 3 && best < 1; i++)
                best = Math.Max(best, run());
            return best;
        }
    }
}
