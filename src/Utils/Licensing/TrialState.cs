/*
 * Names three licensing trial states, Welcome, FirstTrial and Trial, valued 0 to 2.
 */
namespace Xceed.Utils.Licensing {
    internal enum TrialState {
        Welcome,
        FirstTrial,
        Trial
    }
}
