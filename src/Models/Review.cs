/*
 * A customer's review: its text, creation time, and a float rating with no enforced range.
 */
using System;

namespace Wellenix.Models
{
    public class Review
    {
        public Customer Customer { get; set; }
        public string ReviewText { get; set; }
        public DateTime CreatedOn { get; set; }
        public float Rating { get; set; }
    }
}
