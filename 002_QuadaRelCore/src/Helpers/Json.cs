/*
 * Runs Newtonsoft JSON conversion on the thread pool through Task.Run, so callers can await it;
 * conversion errors are raised when the task is awaited.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace QuadaRel.Core.Helpers
{
    public static class Json
    {
        public static async Task<T> ToObjectAsync<T>(string value) =>
           await Task.Run(() => JsonConvert.DeserializeObject<T>(value));

        public static async Task<string> StringifyAsync(object value) =>
             await Task.Run(() => JsonConvert.SerializeObject(value));
    }
}
