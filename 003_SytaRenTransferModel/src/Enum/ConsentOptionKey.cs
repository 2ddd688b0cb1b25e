/*
 * Keys for three consent options, numbered 0 to 2 in declaration order.
 */
using System;

namespace SytaRen.TransferModel.Enum
{
    public enum ConsentOptionKey
    {
        InformedRights, DevAndSharing, StudentDataAllowedToBeStored
    }
}
