/*
 * Holds indexing and following permissions, both true on creation; only code in this assembly can
 * change them.
 */
namespace RobotRules
{
    public class RobotControlStrategy
    {
        #region Properties

        public bool CanIndex { get; internal set; }
        public bool CanFollow { get; internal set; }

        #endregion

        #region Construction

        internal RobotControlStrategy()
        {
            CanIndex = true;
            CanFollow = true;
        }

        #endregion
    }
}
