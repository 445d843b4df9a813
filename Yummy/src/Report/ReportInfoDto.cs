namespace Yummy.Report
{
    public class ReportInfoDto
    {
        public int ID { get; set; }

        public string ReportType { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Parameters { get; set; }

        public string ScriptingLanguage { get; set; }

        public string Author { get; set; }

        public string Dependencies { get; set; }

        public string TemplateFileName { get; set; }

        public string Data { get; set; }

        public string Script { get; set; }

        public byte[] Template { get; set; }

        /// <summary>
        /// Copies fields from any object exposing these members, bound at runtime, so a missing
        /// member or a value that can't convert to the property type throws when called. Script and
        /// Template are not set here and keep whatever the dto already held.
        /// </summary>
        public static void FillFromReport(ReportInfoDto dto, dynamic r)
        {
            dto.Author = r.Author;
            dto.Data = r.Data;
            dto.Dependencies = r.Dependencies;
            dto.Description = r.Description;
            dto.ID = r.ID;
            dto.Name = r.Name;
            // Parameters is the string returned by the report's own SerialiseParameters method,
            // not a copied property.
            dto.Parameters = r.SerialiseParameters();
            dto.ReportType = r.ReportType;
            dto.ScriptingLanguage = r.ScriptingLanguage;
            dto.TemplateFileName = r.TemplateFileName;
        }

        /// <summary>
        /// Builds a new dto and fills it through FillFromReport, so Script and Template stay null.
        /// </summary>
        public static ReportInfoDto FromReport(dynamic report)
        {
            ReportInfoDto dto = new ReportInfoDto();
            FillFromReport(dto, report);
            return dto;
        }


    }
}
