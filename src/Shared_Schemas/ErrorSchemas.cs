/*
 * Defines a JSON-serialisable error record, an enum of error kinds each tagged with display text,
 * and an extension that turns an int into that text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Newtonsoft.Json;

namespace Integrate.SharedSchemas.LocalServiceApi.Error
{
    public class ErrorCode
    {
        public string Code { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Starts as an empty string rather than null, so the serialised error always carries a
        /// string here.
        /// </summary>
        public string IntegrationId { get; set; } = string.Empty;
        public string CoronaId { get; set; }
        public string RequestId { get; set; }
        public string Type { get; set; }

        public override string ToString()
        {
            // Uses Newtonsoft defaults, so any unset string property appears as null in the
            // output.
            return JsonConvert.SerializeObject(this);
        }
    }
}

namespace Integrate.SharedSchemas.Enums
{
    public enum Errors
    {
        [Display(Name = "Empty return")]
        EmptyReturn = 0,
        [Display(Name = "Error: ")]
        Message = 1,
        [Display(Name = "No such API")]
        NoApi = 5,
        [Display(Name = "Integration failed")]
        IntegrationFailed = 6,
        [Display(Name = "Integration failed: ")]
        IntegrationFailedWithMessage = 7,
        [Display(Name = "Deprecated API")]
        DeprecatedApi = 8
    }
}

namespace Integrate.SharedSchemas.Utils
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Maps the int to a member name, then reads that field's Display name; 5 gives "NoApi",
        /// then "No such API". An int with no member, such as 2, leaves GetField without a name and
        /// it throws.
        /// </summary>
        public static string GetEnumDisplayValue<T>(this int value) where T : Enum
        {
            return typeof(T).GetField(Enum.GetName(typeof(T), value)).GetCustomAttribute<DisplayAttribute>().Name;
        }
    }
}
