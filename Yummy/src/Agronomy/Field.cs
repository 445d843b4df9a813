using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using Yummy.List;
using Yummy.Types;

namespace Yummy.Agronomy
{
	/// <summary>
	/// Static information about a field in a given year, such as cultivar, planting date, number of plants, grower and location.
	/// </summary>
	[ProtoContract(ImplicitFields = ImplicitFields.AllFields)]
	public class Field
	{
		/// <summary>
		/// Parameterless constructor for protobuf-net.
		/// </summary>
		private Field() {}

		public Field(int fieldYear, int fieldNumber, Guid? cultivarId, DateTime? plantedAt, int? numPlants, Guid? growerId, int? location, string name)
		{
			FieldYear = fieldYear;
			FieldNumber = fieldNumber;
			CultivarId = cultivarId;
			PlantedAt = plantedAt;
			NumPlants = numPlants;
			GrowerId = growerId;
			Location = location;
			Name = name;
		}

		/// <summary>
		/// The year this field information is for.
		/// </summary>
		public int FieldYear { get; private set; }

		public int FieldNumber { get; private set; }

		public Guid? CultivarId { get; private set;}

		public DateTime? PlantedAt { get; private set; }

		public int? NumPlants { get; private set; }

		public Guid? GrowerId { get; private set; }

		public int? Location { get; private set; }

		public string? Name { get; private set; }

		[ProtoIgnore]
		public string? CultivarName { get; private set; }


		/// <summary>
		/// Gets the display name for the field information, or if no display has been set, generates one 
		/// </summary>
		[ProtoIgnore]
		public string? DisplayName => GetDisplayName(Name, FieldNumber);

		/// <summary>
		/// Sets CultivarName from the first cultivar whose guid equals CultivarId. With no id, or
		/// no match, the name becomes "unknown". It is not serialized.
		/// </summary>
		public void NameCultivar(IEnumerable<Cultivar> cults) {
			var c = cults.FirstOrDefault(a => CultivarId switch { var guid when guid is not null => a.CultivarGuid == guid, _ => false });
			CultivarName = c is null ? "unknown" : c.Description;
		}

		public override bool Equals(object? obj) {
			// a field is identified by its number and year
			if (obj is null || GetType() != obj.GetType()) {
				return false;
			}
			else {
				var a = (Field)obj;
				return FieldNumber == a.FieldNumber && FieldYear == a.FieldYear;
			}
		}

		/// <summary>
		/// Hashes the same two values Equals compares, year and number. Keep the two methods in
		/// step.
		/// </summary>
		public override int GetHashCode() {
			unchecked {
				var hashCode = -2078628104;
				hashCode = hashCode * -1521134295 + FieldYear.GetHashCode();
				hashCode = hashCode * -1521134295 + FieldNumber.GetHashCode();
				return hashCode;
			}
		}

		/// <summary>
		/// When you want to display a Field Name, you have to consider that the name of a field can be null.
		/// If the field name is null we use a string like "Field {fieldNumber}"
		/// </summary>
		/// <param name="name"></param>
		/// <param name="fieldNumber"></param>
		/// <returns></returns>
		public static string GetDisplayName(string? name, int fieldNumber) {
			if (!string.IsNullOrEmpty(name)) {
				return name;
			}
			else {
				return $"Field {fieldNumber}";
			}
		}

		/// <summary>
		/// Uses the name from the latest year of the field. If no field has that number, it falls
		/// back to "Field n".
		/// </summary>
		public static string GetDisplayName(int fieldNumber, IEnumerable<Field> fields) {
			var f = fields.Where(a => a.FieldNumber == fieldNumber).OrderByDescending(f=>f.FieldYear).FirstOrDefault();
			return GetDisplayName(f?.Name, fieldNumber);
		}

	}
}
