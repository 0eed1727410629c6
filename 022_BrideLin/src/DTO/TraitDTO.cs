/*
 * Three shapes of a trait record: a basic one with id, name and description, a details one that
 * adds counts of its user and group assignments, and a full one that carries user and group values
 * both as name-value pairs and as plain strings. In each shape, data annotation validation
 * requires Name.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace BrideLin.DTO
{
    public class TraitBasicDTO
    {
        public Int32 Id { get; set; }
        [Required]
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class TraitDetailsDTO
    {
        public Int32 Id { get; set; }
        [Required]
        public string Name { get; set; }
        public string Description { get; set; }
        public Int32 UserTraitsCount { get; set; }
        public Int32 UserGroupTraitsCount { get; set; }
    }

    public class TraitDTO
    {
        public Int32 Id { get; set; }
        [Required]
        public string Name { get; set; }
        public string Description { get; set; }
        [Display(Name = "User Values")]
        public NameValuePairDTO[] UserTraits { get; set; }
        [Display(Name = "Group Values")]
        public NameValuePairDTO[] UserGroupTraits { get; set; }
        [Display(Name = "User Values")]
        public string[] UserTraitsValues { get; set; }
        [Display(Name = "Group Values")]
        public string[] UserGroupTraitsValues { get; set; }
    }
}
