using System.Collections;

namespace ClassifierSystems
{
    /// <summary>
    /// Interface, that aggregates common XCS methods.
    /// </summary>
    public interface IClassifierSystem
    {
        /// <summary>
        /// Determines action for the specified environment state.
        /// </summary>
        /// <param name="state">Current environment state.</param>
        /// <returns>Determined action.</returns>
        BitArray DetermineAction(BitArray state);

        /// <summary>
        /// Receives reward.
        /// </summary>
        /// <param name="reward">Reward that has been received.</param>
        void ReceiveReward(double reward);

        /// <summary>
        /// Resets the classifier system.
        /// </summary>
        void Reset();
    }
}
