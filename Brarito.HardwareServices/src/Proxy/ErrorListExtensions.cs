/*
 * Copies each entry of a hardware-layer error list into a kiosk error list, keeping code,
 * description and details and making each entry a warning or an error.
 */
using KioskResult = Brarito.KioskEngine.ComponentModel.ErrorList;
using HALResult = Brarito.HAL.Core.ErrorList;

namespace Brarito.HardwareServices.Proxy
{
    internal static class ErrorListExtensions
    {
        public static void AddToLocalErrorList(this HALResult foreginErrorList, KioskResult errors)
        {
            foreach (var hardwareError in foreginErrorList)
            {
                // IsWarning picks NewWarning over NewError, and entries are added in the order the
                // source list yields them.
                errors.Add(hardwareError.IsWarning ? Brarito.KioskEngine.ComponentModel.Error.NewWarning(hardwareError.Code,hardwareError.Description,hardwareError.Details)
                               : Brarito.KioskEngine.ComponentModel.Error.NewError(hardwareError.Code,hardwareError.Description,hardwareError.Details));
            }
        }
    }
}
