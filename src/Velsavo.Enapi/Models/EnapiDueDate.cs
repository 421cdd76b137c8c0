/*
 * Holds a due date as a type paired with a date and time value.
 */
using Velsavo.Enapi.Resources;
using Velsavo.Helpers;
using Velsavo.Mbus;
using System;

namespace Velsavo.Enapi.Models
{
    public class EnapiDueDate
    {
        public EnapiDueDateType Type { get; set; }

        public DateTime DateTime { get; set; }
    }
}
