/*
 * Plan features with fixed numeric values from 0 to 10; None is 0.
 */
using System;

namespace SytaRen.TransferModel.Enum
{
    public enum PlanFeature
    {
        None = 0,
        StudentAccess = 1,
        StudentHelp = 2,
        SupportPhone = 3,
        SupportPriority = 4,
        EyeTrackerCount = 5,
        BookCount = 6,
        StudentCount = 7,
        ParentAccess = 8,
        DistrictAccess = 9,
        AllowHelpModes = 10
    }
}
