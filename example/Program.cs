using System;
using System.Collections;

namespace Example
{
    using ClassifierSystems;

    /// <summary>
    /// Trains an XCS and then a ZCS on the 6-multiplexer: the first two bits of the state address
    /// one of the other four, and the right action is the addressed bit.
    /// </summary>
    public static class Program
    {
        private static readonly Random rand = new Random();

        public static void Main(string[] args)
        {
            int steps = args.Length > 0 ? int.Parse(args[0]) : 20000;

            XCSClassifierSystem xcs = new XCSClassifierSystem(400, 6, 1);
            Report("XCS", Train(xcs, w => xcs.Work = w, steps), xcs.PopulationSize);

            ZCSClassifierSystem zcs = new ZCSClassifierSystem(400, 6, 1);
            Report("ZCS", Train(zcs, w => zcs.Work = w, steps), zcs.PopulationSize);
        }

        /// <summary>
        /// Runs one single-step problem a step, alternating explore and exploit steps, and returns
        /// the share of right answers among the exploit steps of the last 1000 steps.
        /// </summary>
        public static double Train(IClassifierSystem system, Action<CFSWork> setWork, int steps)
        {
            int right = 0, exploits = 0;
            for (int step = 0; step < steps; step++)
            {
                bool exploit = step % 2 == 1;
                setWork(exploit ? CFSWork.Exploits : CFSWork.Explores);

                BitArray state = new BitArray(6);
                for (int i = 0; i < state.Count; i++)
                    state[i] = rand.Next(2) == 1;

                bool correct = system.DetermineAction(state)[0] == Multiplexer(state);
                system.ReceiveReward(correct ? 1000 : 0);
                system.Reset();

                if (exploit && step >= steps - 1000)
                {
                    exploits++;
                    if (correct) right++;
                }
            }
            return exploits == 0 ? 0 : (double)right / exploits;
        }

        public static bool Multiplexer(BitArray state)
        {
            int address = (state[0] ? 2 : 0) + (state[1] ? 1 : 0);
            return state[2 + address];
        }

        private static void Report(string name, double accuracy, int populationSize)
        {
            Console.WriteLine("{0}: exploit accuracy over the last steps {1:P1}, population size {2}",
                name, accuracy, populationSize);
        }
    }
}
