/*
 * Holds what a shopper submits for a product review; the rating is optional and the creation time
 * is kept with the review.
 */
using System;

namespace Wellenix.Models
{
    public class ProductReviewViewModel
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string Title { get; set; }
        public string Comments { get; set; }
        public int? Rating { get; set; }
        public DateTime CreatedOn { get; set; }
    }
}
