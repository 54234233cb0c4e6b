// Stands in for LnSecurityLib: the status and delivery-type codes its callers compare with, and the buffer GenereteHash returns.
using System;

namespace LnSecurityLib
{
    public enum LnStatus
    {
        Fail,
        Success = 3
    }

    public static class LnMRE
    {
        public const byte CONVENIO = 3;
    }

    public class StringBuffer
    {
        public string BuildBuffer() => Guid.NewGuid().ToString("N").ToUpper();
    }
}
