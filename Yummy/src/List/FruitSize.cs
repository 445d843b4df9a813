/*
 * Describes a fruit size with a string id, a description limited to 1 to 20 characters on
 * construction, a numeric order, an archived flag and an optional central size code.
 */
using System.Diagnostics.CodeAnalysis;

namespace Yummy.List
{
    public class FruitSize
    {
        public FruitSize(string id, string description, string? freshSizeCode, int order, bool isArchived)
        {
            // A null description throws NullReferenceException from the length check rather than
            // ArgumentException.
            if (!IsValidDescription(description))
            {
                throw new ArgumentException("Description must be between 1 and 20 characters");
            }

            Id = id;
            Description = description;
            FreshSizeCode = freshSizeCode;
            Order = order;
            IsArchived = isArchived;
        }

        public string Id { get; private set; }
        public string Description { get; private set; }
        public string? FreshSizeCode { get; private set; }
        public int Order { get; private set; }
        public bool IsArchived { get; private set; }

        /// <summary>
        /// Derived solely from FreshSizeCode: any non-empty code makes the size accepted.
        /// </summary>
        public bool IsCentrallyAccepted
        {
            get
            {
                return !string.IsNullOrEmpty(FreshSizeCode);
            }
        }

        public static bool IsValidDescription(string desc) => desc.Length <= 20 && desc.Length > 0;
    }
}
