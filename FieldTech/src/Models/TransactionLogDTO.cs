/*
 * Who did a work order's last check-in or check-out, and when.
 */
using System;

namespace FieldTech.Models
{
    public class TransactionLogDTO
    {
        public string TechName { get; set; }
        public DateTime DateTimestamp { get; set; }
    }
}
