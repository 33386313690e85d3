/*
 * Adds feature list, feature name and version strings to ModelBase, with no logic of its own.
 */
using System;
using MIMICShared;
using MIMICShared.Model;
using Newtonsoft.Json;

namespace SelraVik.Models
{
    public class NewFeatureModel : ModelBase
    {
        public string Features { get; set; }
        public string FeatureName { get; set; }
        public string Version { get; set; }
    }
}
