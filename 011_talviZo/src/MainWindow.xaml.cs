using System;
using System.Collections.Generic;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using Microsoft.CSharp;
using PvDotNet;

namespace talviZo
{
    // Feature 정보 클래스
    public class FeatureInfo
    {
        public string FeatureName { get; set; }
        public string FeatureDefine { get; set; }
        public PvGenType FeatureType { get; set; }
    }

    // Category 정보 클래스
    public class CategoryData
    {
        public string CategoryName { get; set; }
        /// <summary>
        /// Starts as an empty list, so features can be added without a null check; the public
        /// setter can still replace it, even with null.
        /// </summary>
        public List<FeatureInfo> Features { get; set; } = new List<FeatureInfo>();
    }

    // Enum 항목 정보 클래스
    public class EnumEntryInfo
    {
        public string EnumName { get; set; }
        public string EnumDefine { get; set; }
    }

    // Enum 항목 전체 정보 클래스
    public class EnumEntryData
    {
        public string FeatureName { get; set; }
        /// <summary>
        /// Also starts empty, holding the entries of the feature named in FeatureName.
        /// </summary>
        public List<EnumEntryInfo> EnumList { get; set; } = new List<EnumEntryInfo>();
    }
}
