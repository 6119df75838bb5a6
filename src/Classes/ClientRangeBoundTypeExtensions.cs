/*
 * Maps the client's bound type onto the Crystal enum with the same three names; any value other
 * than the two bound cases, including NoBound and undefined casts, becomes NoBound.
 */
using CrystalDecisions.Shared;
using WelreRiaClient.Classes;

namespace WelreRia.GuiGenerator.Classes
{
    public static class ClientRangeBoundTypeExtensions
    {
        public static RangeBoundType ToRangeBoundType(this ClientRangeBoundType boundType)
        {
            switch (boundType)
            {
                case ClientRangeBoundType.BoundExclusive:
                    return RangeBoundType.BoundExclusive;

                case ClientRangeBoundType.BoundInclusive:
                    return RangeBoundType.BoundInclusive;

                default:
                    return RangeBoundType.NoBound;
            }
        }
    }
}
