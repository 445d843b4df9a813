/*
 * Mutable pair of a work category id and its description.
 */
namespace Yummy.Employees
{
    public class WorkCategory
    {
        public int WorkCategoryId { get; set; }

        public string Description { get; set; }

        public WorkCategory(int workCategoryId, string description)
        {
            WorkCategoryId = workCategoryId;
            Description = description;
        }
    }
}
