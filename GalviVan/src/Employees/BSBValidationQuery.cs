/*
 * Sends a BSB as a JSON object to a remote validation function and returns the reply, decoded as a
 * JSON string.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Yummy.Types;

namespace GalviVan.Employees
{
    public  class BSBValidationQuery
    {
        public BSBValidationQuery()
        {
        }

        public async Task<string> ValidateBSB(string bsb)
        {
            string url = @"https://validation-service.example/api/HttpTriggerCSharp1?code=YOUR_FUNCTION_KEY";
            using (HttpClient client = new HttpClient())
            {
                // A null BSB is sent as an empty string, so the body is always {"BSB":"..."}.
                var json = new {BSB = bsb ?? "" };
                var jsonString = JsonConvert.SerializeObject(json);
                var response = await client.PostAsync(
                    url,
                    new StringContent(jsonString, Encoding.UTF8, "application/json"));
                var jsonResult = await response.Content.ReadAsStringAsync();
                // The response body must be a JSON string literal. The status code is not checked
                // before decoding.
                return JsonConvert.DeserializeObject<string>(jsonResult);
            }
        }
    }
}
