using Velsavo.Enapi.Resources;
using Velsavo.Helpers;
using Velsavo.Mbus;
using System;

namespace Velsavo.Enapi.Models
{
    /// <summary>
    /// Represents the due date type.
    /// </summary>
    public enum EnapiDueDateType
    {
        Unused = 0x00,

        DueAt = 0x01,

        DueAfter = 0x02,

        DueEvery = 0x04
    }

    public class EnapiDueDate
    {
        public EnapiDueDateType Type { get; set; }

        public DateTime DateTime { get; set; }
    }
}
