/*
 * Holds one resource's id, name and display category for a log table, along with any named
 * expression values. When System.Text.Json serializes the record, the expression values are
 * written as extra top-level properties rather than as an array. Any colors among them become
 * plain ARGB integers.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BrideLin.DTO
{
    public class ResourceInfoRecordDTO : ILogExpressionRecord
    {
        public ResourceInfoRecordDTO(string resourceId, string resourceName, string displayCategory)
        {
            ResourceId = resourceId;
            ResourceName = resourceName;
            DisplayCategory = displayCategory;
        }

        [Display(Name = "Resource Id")]
        [Obfuscation(Exclude = true)]
        public string ResourceId { get; set; }

        [Display(Name = "Resource Name")]
        [Obfuscation(Exclude = true)]
        public string ResourceName { get; set; }

        [Display(Name = "Display Category")]
        [Obfuscation(Exclude = true)]
        public string DisplayCategory { get; set; }

        [JsonIgnore]
        [Browsable(false)]
        public LogExpressionValueDTO[] ExpressionValues { get; set; }

        /// <summary>
        /// Rebuilt from ExpressionValues on every get, and JsonExtensionData writes each entry as
        /// its own JSON property beside ResourceId and the others. Null entries and entries without
        /// a name are dropped, and two entries with the same name make ToDictionary throw. A Color
        /// value is turned into its ARGB integer and parsed into a JsonElement so that it is
        /// written as a number; opaque red, for example, becomes -65536. The invariant culture
        /// keeps the minus sign in a form that JSON parsing accepts.
        /// </summary>
        [JsonExtensionData]
        [Browsable(false)]
        public Dictionary<string, object> AdditionalExpressions =>
            ExpressionValues == null
                ? new Dictionary<string, object>()
                : ExpressionValues.Where(x => x?.Name != null)
                    .ToDictionary(x => x.Name, x => x.Value is Color ? JsonDocument.Parse((x.Value as Color?).Value.ToArgb().ToString(System.Globalization.CultureInfo.InvariantCulture)).RootElement : x.Value);
    }
}
