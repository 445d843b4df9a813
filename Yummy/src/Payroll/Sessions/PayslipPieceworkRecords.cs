using System.Collections.Generic;
using System.Text.Json;

namespace Yummy.Payroll.Sessions;

// Deserialized, typed view of all sessions included in a payslip
public record PayslipPieceworkRecords(
    int PayslipId,
    SessionPieceworkRecord[] Sessions);

// Raw storage projection: JSON text persisted in the payslip
public record PayslipPieceworkRecordsDto(
    int PayslipId,
    string WorkRecords)
{
    // Deserialize JSON text into a real value
    public PayslipPieceworkRecords ToReal()
    {
        // Parse the JSON array into the real structure
        // If parsing fails, return an empty real value
        try
        {
            // Deserialize into a list first
            var sessions = JsonSerializer.Deserialize<List<SessionPieceworkRecord>>(WorkRecords);

            // Convert list to array and return the real value
            return new PayslipPieceworkRecords(
                PayslipId,
                sessions!.ToArray());
        }
        catch (Exception)
        {
            // If deserialization fails, return an empty array
            return new PayslipPieceworkRecords(
                PayslipId,
                Array.Empty<SessionPieceworkRecord>());
        }
    }

    // Serialize a real value into the dto
    public static PayslipPieceworkRecordsDto From(PayslipPieceworkRecords r)
    {
        // Serialize the sessions array to JSON
        var json = JsonSerializer.Serialize(r.Sessions);

        // Build the dto with serialized json
        return new PayslipPieceworkRecordsDto(
            r.PayslipId,
            json);
    }
}
