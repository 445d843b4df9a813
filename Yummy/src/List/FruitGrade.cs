/*
 * Describes a fruit grade with a description limited to 1 to 20 characters, a numeric order and an
 * optional central grade code.
 */
namespace Yummy.List
{
    public class FruitGrade
    {
        /// <summary>
        /// Creates an unvalidated instance with default values, reachable only from inside the
        /// class or by reflection.
        /// </summary>
        private FruitGrade()
        {
        }

        public FruitGrade(int id, string description, string? freshGradeCode, int order)
        {
            if (!IsValidDescription(description))
            {
                throw new ArgumentException("Description must be between 1 and 20 characters");
            }

            Id = id;
            Description = description;
            FreshGradeCode = freshGradeCode;
            Order = order;
        }

        public int Id { get; private set; }
        public string Description { get; private set; }
        public string? FreshGradeCode { get; private set; }
        public int Order { get; private set; }

        /// <summary>
        /// True for any non-empty FreshGradeCode; null and "" both count as not accepted.
        /// </summary>
        public bool IsCentrallyAccepted
        {
            get
            {
                return !string.IsNullOrEmpty(FreshGradeCode);
            }
        }

        public static bool IsValidDescription(string desc) => desc.Length <= 20 && desc.Length > 0;
    }
}
