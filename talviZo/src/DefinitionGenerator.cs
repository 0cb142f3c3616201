/*
 * Connects to detected cameras through PvDotNet, reads each device's parameter tree, and writes
 * the feature names and enum-entry values to a file as C++ #define lines or C# const strings. Each
 * generator groups the given devices by model. With one model it reads the first device and writes
 * a single block. With several models it intersects the features of the devices within each model,
 * maps every feature and enum entry to the set of models that expose it, and writes one block per
 * model subset, from the full set down to single models. Only one device is connected at a time,
 * held in _device, and all output is appended block by block to a file the generator deletes
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using PvDotNet;
using System.ComponentModel;
using System.Xaml;
using System.Text.RegularExpressions;
using System.Collections;

namespace talviZo
{
    /// <summary>
    /// Dispose disconnects a device that a failed read left connected.
    /// </summary>
    public class DefinitionGenerator : IDisposable
    {
        /// <summary>
        /// The one open connection, or null when none is open; OpenDevice and CloseDevice are the
        /// only code that sets it.
        /// </summary>
        private PvDevice _device;

        ~DefinitionGenerator()
        {

        }

        /// <summary>
        /// Disconnects any open device and then suppresses the finalizer.
        /// </summary>
        public void Dispose()
        {
            CloseDevice();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs discovery over every interface PvSystem finds and keeps devices whose vendor name
        /// contains a fixed lowercase substring; lowercasing first makes the match
        /// case-insensitive. Results come in interface order, then index order, and no device is
        /// connected.
        /// </summary>
        public List<PvDeviceInfo> GetAvailableCameraInformation()
        {
            List<PvDeviceInfo> pvDeviceInfoList = new List<PvDeviceInfo>();

            using (var lSystem = new PvSystem())
            {
                lSystem.DetectionTimeout = 500;
                lSystem.Find();

                // Loop through pinterface in psystem
                foreach (var lInterface in lSystem)
                {
                    //// Loop through all pdevice info inside pinterface
                    for (uint i = 0; i < lInterface.DeviceCount; i++)
                    {
                        var deviceinfo = lInterface.GetDeviceInfo(i);
                        if (deviceinfo.VendorName.ToLower().Contains("crevis"))
                        {
                            pvDeviceInfoList.Add(deviceinfo);
                        }
                    }
                }
                return pvDeviceInfoList;
            }
        }

        /// <summary>
        /// Empty input writes nothing and leaves any existing file in place. Every block after that
        /// is appended, so the target file is deleted first to avoid mixing in old output.
        /// </summary>
        public void GeneratorCPP(string fileName, string filePath, params PvDeviceInfo[] deviceInfos)
        {
            if (deviceInfos == null || deviceInfos.Length == 0)
            {
                return;
            }

            string fullPath = Path.Combine(filePath, fileName);
            if (File.Exists(fullPath))
                File.Delete(fullPath);

            // Groups are keyed by ModelName in first-seen order, and that order fixes the order of
            // the model names in the written titles.
            var modelGroups = deviceInfos.GroupBy(d => d.ModelName).ToList();
            // Input is non-empty here, so this branch means exactly one model. Only that model's
            // first device is read, so other devices of the same model are not intersected.
            if (modelGroups.Count < 2)
            {
                foreach (var deviceGroup in modelGroups)
                {
                    OpenDevice(deviceGroup.First());
                    var (categories, enums) = GetFeatureLists(_device.Parameters);
                    CloseDevice();
                    WriteToFileCpp((categories, enums), $"/*--- Features for : {deviceGroup.Key} ---*/", fileName, filePath);
                }
                return;
            }


            // Devices are connected one after another here, once each, before anything is written.
            var (featuresByCombination, enumsByCombination, modelNames) = ProcessDeviceFeatures(modelGroups);
            WriteCombinationGroup(modelNames, featuresByCombination, enumsByCombination, fileName, filePath, WriteCppData);
            // Each feature belongs to exactly one model set, and every non-empty subset is visited
            // exactly once, so each feature is written in one block. For models A, B, C the order
            // is A,B,C, then A,B / A,C / B,C, then A, B, C. With two models this loop does not
            // run.
            for (int length = modelNames.Count - 1; length >= 2; length--)
            {
                foreach (var combination in GetCombinations(modelNames, length))
                {
                    WriteCombinationGroup(combination, featuresByCombination, enumsByCombination, fileName, filePath, WriteCppData);
                }
            }
            foreach (var modelName in modelNames)
            {
                WriteCombinationGroup(new List<string> { modelName }, featuresByCombination, enumsByCombination, fileName, filePath, WriteCppData);
            }
        }
        /// <summary>
        /// Writes a static class of const strings. The namespace and class header come first, then
        /// the same blocks as the C++ generator, then the closing braces.
        /// </summary>
        public void GeneratorCSharp(string fileName, string filePath, string namespaceName, string className, params PvDeviceInfo[] deviceInfos)
        {
            if (deviceInfos == null || deviceInfos.Length == 0)

            {
                return;
            }

            string fullPath = Path.Combine(filePath, fileName);
            if (File.Exists(fullPath))
                File.Delete(fullPath);

            // The directory must exist before the header writer creates the file.
            Directory.CreateDirectory(filePath);

            var modelGroups = deviceInfos.GroupBy(d => d.ModelName).ToList();
            // The header writer is disposed before the group writers reopen the same file for
            // append. An open writer would block them, because each opens its own stream.
            using (StreamWriter sw = new StreamWriter(fullPath, false, System.Text.Encoding.UTF8))
            {
                sw.WriteLine($"namespace {namespaceName}");
                sw.WriteLine("{");
                sw.WriteLine($"    public static class {className}");
                sw.WriteLine("    {");
            }
                if (modelGroups.Count < 2)
                {
                    foreach (var deviceGroup in modelGroups)
                    {
                        OpenDevice(deviceGroup.First());
                        var (categories, enums) = GetFeatureLists(_device.Parameters);
                        CloseDevice();
                        WriteToFileCSharp((categories, enums), $"// --- Features for : {deviceGroup.Key} ---", fileName, filePath);
                    }
                }
                else
                {
                    // --- Find common features and create combination groups ---
                    var (featuresByCombination, enumsByCombination, modelNames) = ProcessDeviceFeatures(modelGroups);
                    WriteCombinationGroup(modelNames, featuresByCombination, enumsByCombination, fileName, filePath, WriteCSharpData);
                    for (int length = modelNames.Count - 1; length >= 2; length--)
                    {
                        foreach (var combination in GetCombinations(modelNames, length))
                        {
                            WriteCombinationGroup(combination, featuresByCombination, enumsByCombination, fileName, filePath, WriteCSharpData);
                        }
                    }
                    foreach (var modelName in modelNames)
                    {
                        WriteCombinationGroup(new List<string> { modelName }, featuresByCombination, enumsByCombination, fileName, filePath, WriteCSharpData);
                    }
                }

            // The closing braces are appended after every group block, which completes the class
            // body that the writers indented.
            using (StreamWriter sw = new StreamWriter(fullPath, true, System.Text.Encoding.UTF8))
            {
                sw.WriteLine("    }");
                sw.WriteLine("}");
            }
        }
        /// <summary>
        /// Reads every device, keeps the features common to all devices of each model, then buckets
        /// every feature and enum entry by the comma-joined, sorted names of the models that expose
        /// it.
        /// </summary>
        private (Dictionary<string, List<(FeatureInfo, string)>> featuresByModelCombination, 
                Dictionary<string, List<(EnumEntryInfo, string)>> enumsByModelCombination, 
                List<string> modelNames) ProcessDeviceFeatures(List<IGrouping<string, PvDeviceInfo>> devicesByModel)
        {
            var modelFeatureSets = GetModelFeatureSets(devicesByModel);
            // When several models share a feature name, the FeatureInfo from the first model wins,
            // so its define and type are the ones written. Enums keyed by EnumDefine follow the
            // same first-wins rule.
            var allFeaturesDict = modelFeatureSets.SelectMany(set => set.Item2.Item1.SelectMany(cat => cat.Features)).GroupBy(f => f.FeatureName).ToDictionary(g => g.Key, g => g.First());
            var allEnumsDict = modelFeatureSets.SelectMany(set => set.Item2.Item2.SelectMany(e => e.EnumList)).GroupBy(ei => ei.EnumDefine).ToDictionary(g => g.Key, g => g.First());

            var featureToModelsMap = GetFeatureToModelsMap(modelFeatureSets);
            var enumToModelsMap = GetEnumToModelsMap(modelFeatureSets);

            var featuresByModelCombination = GroupFeaturesByModelCombination(featureToModelsMap, allFeaturesDict, modelFeatureSets);
            var enumsByModelCombination = GroupEnumsByModelCombination(enumToModelsMap, allEnumsDict, modelFeatureSets);
            
            var modelNames = devicesByModel.Select(g => g.Key).ToList();

            return (featuresByModelCombination, enumsByModelCombination, modelNames);
        }
        /// <summary>
        /// Connects to each device in turn, one at a time, and intersects their feature lists. A
        /// model's result contains only the categories, features and enum entries present on every
        /// one of its devices.
        /// </summary>
        private List<(string ModelName, (List<CategoryData>, List<EnumEntryData>))> GetModelFeatureSets(List<IGrouping<string, PvDeviceInfo>> devicesByModel)
        {
            var result = new List<(string, (List<CategoryData>, List<EnumEntryData>))>();

            foreach (var modelGroup in devicesByModel)
            {
                var allSetsForModel = new List<(List<CategoryData>, List<EnumEntryData>)>();
                foreach (var deviceInfo in modelGroup)
                {
                    OpenDevice(deviceInfo);
                    allSetsForModel.Add(GetFeatureLists(_device.Parameters));
                    CloseDevice();
                }

                // Groups from GroupBy are never empty, so First always has a set to start from.
                var commonCategories = allSetsForModel.First().Item1;
                var commonEnums = allSetsForModel.First().Item2;

                foreach (var lists in allSetsForModel.Skip(1))
                {
                    var (cats, enums) = lists;
                    commonCategories = GetCommonCategoryData(commonCategories, cats);
                    commonEnums = GetCommonEnumEntryData(commonEnums, enums);
                }
                result.Add((modelGroup.Key, (commonCategories, commonEnums)));
            }
            return result;
        }

        /// <summary>
        /// Model names are added in modelFeatureSets order and sorted later, when the key is built.
        /// </summary>
        private Dictionary<string, List<string>> GetFeatureToModelsMap(List<(string ModelName, (List<CategoryData>, List<EnumEntryData>))> modelFeatureSets)
        {
            var featureToModelsMap = new Dictionary<string, List<string>>();
            foreach (var (modelName, data) in modelFeatureSets)
            {
                foreach (var feature in data.Item1.SelectMany(c => c.Features))
                {
                    if (!featureToModelsMap.ContainsKey(feature.FeatureName))
                        featureToModelsMap[feature.FeatureName] = new List<string>();
                    featureToModelsMap[feature.FeatureName].Add(modelName);
                }
            }
            return featureToModelsMap;
        }

        /// <summary>
        /// Entries are keyed by EnumDefine. That name is the feature's display-name define plus the
        /// entry's display-name define, so identical entry names under different features stay
        /// distinct.
        /// </summary>
        private Dictionary<string, List<string>> GetEnumToModelsMap(List<(string ModelName, (List<CategoryData>, List<EnumEntryData>))> modelFeatureSets)
        {
            var enumToModelsMap = new Dictionary<string, List<string>>();
            foreach (var (modelName, data) in modelFeatureSets)
            {
                foreach (var enumInfo in data.Item2.SelectMany(e => e.EnumList))
                {
                    if (!enumToModelsMap.ContainsKey(enumInfo.EnumDefine))
                        enumToModelsMap[enumInfo.EnumDefine] = new List<string>();
                    enumToModelsMap[enumInfo.EnumDefine].Add(modelName);
                }
            }
            return enumToModelsMap;
        }

        /// <summary>
        /// Groups features by the set of models that have them. If Gain is on A, B and C and Gamma
        /// only on A and C, the keys become "A,B,C" → [Gain] and "A,C" → [Gamma]. Each value pairs
        /// the feature with its parent category name.
        /// </summary>
        private Dictionary<string, List<(FeatureInfo, string)>> GroupFeaturesByModelCombination(
            Dictionary<string, List<string>> featureToModelsMap, 
            Dictionary<string, FeatureInfo> allFeaturesDict, 
            List<(string ModelName, (List<CategoryData>, List<EnumEntryData>))> modelFeatureSets)
        {
            // The parent category comes from the first model that lists the feature, so a feature
            // filed under different categories in different models is written under the first one.
            var featureParentCategoryMap = modelFeatureSets
                .SelectMany(set => set.Item2.Item1.SelectMany(cat => cat.Features.Select(f => new { f.FeatureName, cat.CategoryName })))
                .GroupBy(x => x.FeatureName)
                .ToDictionary(g => g.Key, g => g.First().CategoryName);

            return featureToModelsMap
                .GroupBy(kvp => string.Join(",", kvp.Value.OrderBy(m => m)))
                .ToDictionary(g => g.Key, g => g.Select(kvp => (allFeaturesDict[kvp.Key], featureParentCategoryMap[kvp.Key])).ToList());
        }

        private Dictionary<string, List<(EnumEntryInfo, string)>> GroupEnumsByModelCombination(
            Dictionary<string, List<string>> enumToModelsMap, 
            Dictionary<string, EnumEntryInfo> allEnumsDict, 
            List<(string ModelName, (List<CategoryData>, List<EnumEntryData>))> modelFeatureSets)
        {
            // Each enum entry is mapped to the display name of the feature that owns it, taken
            // from the first model that lists the entry.
            var enumParentFeatureMap = modelFeatureSets
                .SelectMany(set => set.Item2.Item2.SelectMany(e => e.EnumList.Select(ei => new { ei.EnumDefine, ParentFeatureName = e.FeatureName })))
                .GroupBy(x => x.EnumDefine)
                .ToDictionary(g => g.Key, g => g.First().ParentFeatureName);

            return enumToModelsMap
                .GroupBy(kvp => string.Join(",", kvp.Value.OrderBy(m => m)))
                .ToDictionary(g => g.Key, g => g.Select(kvp => (allEnumsDict[kvp.Key], enumParentFeatureMap[kvp.Key])).ToList());
        }
        /// <summary>
        /// Looks up one model subset and rebuilds CategoryData and EnumEntryData lists from the
        /// flat pairs. The result goes to the writer only if something is left.
        /// </summary>
        private void WriteCombinationGroup(
            List<string> combination, 
            Dictionary<string, List<(FeatureInfo, string)>> featuresByCombination, 
            Dictionary<string, List<(EnumEntryInfo, string)>> enumsByCombination, 
            string fileName, 
            string filePath, 
            Action<((List<CategoryData> lstcategories, List<EnumEntryData> lstenumentries), string title, string fileName, string filePath)> writerAction)
        {
            // The key is sorted and comma-joined the same way as the map keys, so the order of the
            // combination does not affect the lookup.
            string currentKeyString = string.Join(",", combination.OrderBy(m => m));
            string title;
            if (combination.Count > 1)
            {
                // The title lists the names in the order the combination gives, not sorted.
                title = $"// --- Common Features in Models: {string.Join(", ", combination)} ---";
            }
            else
            {
                title = $"// --- Unique Features for Model: {combination.First()} ---";
            }

            var categoriesToDefine = new List<CategoryData>();
            if (featuresByCombination.TryGetValue(currentKeyString, out var groupedFeatures))
            {
                // Features are regrouped under their parent category name, which recreates the
                // per-category sections the writers expect.
                categoriesToDefine = groupedFeatures
                    .GroupBy(f => f.Item2)
                    .Select(g => new CategoryData { CategoryName = g.Key, Features = g.Select(x => x.Item1).ToList() })
                    .ToList();
            }

            var enumsToDefine = new List<EnumEntryData>();
            if (enumsByCombination.TryGetValue(currentKeyString, out var groupedEnums))
            {
                enumsToDefine = groupedEnums
                    .GroupBy(e => e.Item2)
                    .Select(g => new EnumEntryData { FeatureName = g.Key, EnumList = g.Select(x => x.Item1).ToList() })
                    .ToList();
            }

            // Subsets with no unique features or enum entries are skipped, so they produce no
            // title in the file.
            if (categoriesToDefine.Any() || enumsToDefine.Any())
            {
                var data = (lstcategories: categoriesToDefine, lstenumentries: enumsToDefine);
                writerAction((data, title, fileName, filePath));
            }
        }
        /// <summary>
        /// Builds each combination by extending a shorter one only with names that compare greater
        /// than its last element. For [B, A, C] and length 2, [B] gives [B,C], [A] gives [A,B] and
        /// [A,C], and [C] gives nothing. Each subset therefore appears once, in ascending order.
        /// </summary>
        private IEnumerable<List<string>> GetCombinations(List<string> list, int length)
        {
            if (length == 1) return list.Select(t => new List<string> { t });
            return GetCombinations(list, length - 1).SelectMany(t => list.Where(e => string.Compare(e, t.Last()) > 0), (t1, t2) => t1.Concat(new List<string> { t2 }).ToList());
        }

        /// <summary>
        /// Keeps the categories named in both lists, and within each category the features matched
        /// by FeatureName. The FeatureInfo objects and the order come from list1, and categories
        /// left with no shared features are dropped.
        /// </summary>
        private List<CategoryData> GetCommonCategoryData(List<CategoryData> list1, List<CategoryData> list2)
        {
            var result = new List<CategoryData>();
            foreach (var categoryName in list1.Select(c => c.CategoryName).Intersect(list2.Select(c => c.CategoryName)).ToList())
            {
                var category1 = list1.First(c => c.CategoryName == categoryName);
                var category2 = list2.First(c => c.CategoryName == categoryName);
                var commonFeatures = category1.Features.Where(f1 => category2.Features.Any(f2 => f2.FeatureName == f1.FeatureName)).ToList();
                if (commonFeatures.Any())
                {
                    result.Add(new CategoryData { CategoryName = categoryName, Features = commonFeatures });
                }
            }
            return result;
        }

        /// <summary>
        /// Matches enum groups by their parent feature's display name and entries by EnumName, the
        /// value string. Entries from list1 are kept, and groups with nothing in common are
        /// dropped.
        /// </summary>
        private List<EnumEntryData> GetCommonEnumEntryData(List<EnumEntryData> list1, List<EnumEntryData> list2)
        {
            var result = new List<EnumEntryData>();

            foreach (var featureName in list1.Select(e => e.FeatureName).Intersect(list2.Select(e => e.FeatureName)).ToList())
            {
                var enumData1 = list1.First(e => e.FeatureName == featureName);
                var enumData2 = list2.First(e => e.FeatureName == featureName);
                var commonEnums = enumData1.EnumList.Where(e1 => enumData2.EnumList.Any(e2 => e2.EnumName == e1.EnumName)).ToList();
                if (commonEnums.Any())
                {
                    result.Add(new EnumEntryData { FeatureName = featureName, EnumList = commonEnums });
                }
            }
            return result;
        }

        private void OpenDevice(PvDeviceInfo deviceInfo)
        {
            // A device left open by a read that threw is closed first.
            CloseDevice();
            // If CreateAndConnect throws, _device stays null because CloseDevice already cleared
            // it.
            _device = PvDevice.CreateAndConnect(deviceInfo);
        }
        private void CloseDevice()
        {
            if(_device != null)
            {
                _device.Disconnect();
                _device = null;
            }
        }

        /// <summary>
        /// Uppercases, turns spaces into underscores and strips every other character that is not
        /// A–Z, 0–9 or underscore. For example, "Exposure Time (us)" becomes "EXPOSURE_TIME_US".
        /// Null or empty input gives an empty string.
        /// </summary>
        private string SanitizeForDefine(string name)
        {
            if (string.IsNullOrEmpty(name)) return string.Empty;
            var sanitized = name.ToUpper().Replace(' ', '_');
            return Regex.Replace(sanitized, "[^A-Z0-9_]", "");
        }

        /// <summary>
        /// Walks categories in index order with a single parameter cursor shared across them. This
        /// relies on the parameter array listing parameters grouped in the same order as the
        /// categories. A category whose parameters are not next in line ends up with no features.
        /// </summary>
        private (List<CategoryData>categories, List<EnumEntryData> enums) GetFeatureLists(PvGenParameterArray lGenParameters)
        {
             List<CategoryData> categories = new List<CategoryData>();
             List<EnumEntryData> enumdatas = new List<EnumEntryData>();
             uint paramIdx = 0;
            
            for (uint catIdx = 0; catIdx < lGenParameters.CategoryCount; catIdx++)
            {
                PvGenCategory pCategory = lGenParameters.GetCategory(catIdx);
                CategoryData lCategoryData = new CategoryData()
                {
                    CategoryName = pCategory.Name,
                };


                // paramIdx is not reset per category. Each category continues from where the
                // previous one stopped.
                while (paramIdx < lGenParameters.Count)
                {
                    PvGenParameter parameter = lGenParameters.Get(paramIdx);
                    if (parameter == null)
                    {
                        paramIdx += 1;
                        continue;
                    }
                    // This is a substring test on the parameter's category path. A non-matching
                    // parameter is not consumed, so the next category starts from it.
                    if (!parameter.Category.Contains(pCategory.Name))
                    {
                        break;
                    }
                    if (!parameter.IsImplemented)
                    {
                        paramIdx += 1;
                        continue;
                    }
                    string defineName = SanitizeForDefine(parameter.DisplayName);
                    // The feature is recorded before the writability check, so read-only enums
                    // still get a feature define but no entries.
                    lCategoryData.Features.Add(new FeatureInfo()
                    {
                        FeatureName = parameter.Name,
                        FeatureDefine = defineName,
                        FeatureType = parameter.Type,
                    });
                    if(parameter.Type == PvGenType.Enum)
                    {
                        if (!parameter.IsWritable)
                        {
                            paramIdx += 1;
                            continue;
                        }
                        EnumEntryData lEnumEntryData = new EnumEntryData()
                        {
                            FeatureName = parameter.DisplayName,
                        };

                        // Only entries reported as available are kept, so the list reflects the
                        // device's current state.
                        PvGenEnum genEnum = (PvGenEnum)parameter;
                        for (int i = 0; i < genEnum.EntriesCount; i++)
                        {
                            PvGenEnumEntry enumEntry = genEnum.GetEntryByIndex(i);
                            if(enumEntry.IsAvailable)
                            {
                                // EnumName holds the entry's value string, which is the text
                                // written inside the quotes. The define joins the feature define
                                // and the sanitized entry display name, for example GAIN_AUTO_OFF.
                                lEnumEntryData.EnumList.Add(new EnumEntryInfo() { EnumName = enumEntry.ValueString, EnumDefine = defineName + "_" + SanitizeForDefine(enumEntry.DisplayName) });
                            }
                        }
                        enumdatas.Add(lEnumEntryData);
                    }
                    paramIdx += 1;
                    continue;
                }
                categories.Add(lCategoryData);
            }

            return (categories, enumdatas);
        }

        /// <summary>
        /// Opens the file in append mode for each block and creates the directory if needed. Writes
        /// the title, then lines such as #define GAIN (char*)"Gain" //Float, skips empty categories
        /// and enum groups, and puts a blank line after each section.
        /// </summary>
        private void WriteToFileCpp((List<CategoryData> lstcategories, List<EnumEntryData> lstenumentries) data, string Title, string fileName, System.String filePath)
        {
            string fullpath = Path.Combine(filePath, fileName);
            Directory.CreateDirectory(filePath);
            using (StreamWriter sw = new StreamWriter(fullpath, true, System.Text.Encoding.UTF8))
            {
                sw.WriteLine(Title ?? "");
                if (data.lstcategories.Any(c => c.Features.Any()))
                {
                    sw.WriteLine("// Feature Definitions");
                    foreach (var category in data.lstcategories)
                    {
                        if (category.Features.Count == 0)
                            continue;
                        sw.WriteLine("// {0}", category.CategoryName);
                        foreach (FeatureInfo feature in category.Features)
                            sw.WriteLine(string.Format("#define {0}\t\t (char*)\"{1}\"\t\t //{2}", feature.FeatureDefine, feature.FeatureName, feature.FeatureType));
                    }
                    sw.WriteLine();
                }

                if (data.lstenumentries.Any(e => e.EnumList.Any()))
                {
                    sw.WriteLine("// Enum Definitions");
                    foreach (var enumData in data.lstenumentries)
                    {
                        if (enumData.EnumList.Count == 0)
                            continue;
                        sw.WriteLine("// {0}", enumData.FeatureName);
                        foreach (EnumEntryInfo enumEntry in enumData.EnumList)
                            sw.WriteLine("#define " + enumEntry.EnumDefine + "\t\t (char*)\"" + enumEntry.EnumName + "\"");
                    }
                    sw.WriteLine();
                }
            }
        }

        /// <summary>
        /// Appends one block inside the class that GeneratorCSharp opened. Each feature becomes a
        /// line such as public const string GAIN = "Gain"; // Float. Calling it without that header
        /// and footer leaves loose members in the file.
        /// </summary>
        private void WriteToFileCSharp((List<CategoryData> lstcategories, List<EnumEntryData> lstenumentries) data, string Title, string fileName, System.String filePath)
        {
            // File path will be created in the GeneratorCSharp method, no need to create Directory here

            string fullpath = Path.Combine(filePath, fileName);
            using (StreamWriter sw = new StreamWriter(fullpath, true, System.Text.Encoding.UTF8))
            {
                // Add some spacing between different groupings
                sw.WriteLine();
                // The eight-space indent places the members inside the namespace and class braces.
                sw.WriteLine($"        {Title}");
                
                if (data.lstcategories.Any(c => c.Features.Any()))
                {
                    sw.WriteLine();
                    sw.WriteLine("        // Feature Definitions");
                    foreach (var category in data.lstcategories)
                    {
                        if (category.Features.Count == 0)
                            continue;
                        sw.WriteLine($"        // {category.CategoryName}");
                        foreach (FeatureInfo feature in category.Features)
                            sw.WriteLine($"        public const string {feature.FeatureDefine} = \"{feature.FeatureName}\"; // {feature.FeatureType}");
                    }
                }
                if (data.lstenumentries.Any(e => e.EnumList.Any()))
                {
                    sw.WriteLine();
                    sw.WriteLine("        // Enum Definitions");
                    foreach (var enumData in data.lstenumentries)
                    {
                        if (enumData.EnumList.Count == 0)
                            continue;
                        sw.WriteLine($"        // {enumData.FeatureName}");
                        foreach (EnumEntryInfo enumEntry in enumData.EnumList)
                            sw.WriteLine($"        public const string {enumEntry.EnumDefine} = \"{enumEntry.EnumName}\";");
                    }
                }
            }
        }

        /// <summary>
        /// Unpacks the tuple that WriteCombinationGroup passes so the C++ writer can serve as its
        /// writerAction. WriteCSharpData does the same for the C# writer.
        /// </summary>
        private void WriteCppData(((List<CategoryData> lstcategories, List<EnumEntryData> lstenumentries) data, string title, string fileName, string filePath) group)
        {
            WriteToFileCpp(group.data, group.title, group.fileName, group.filePath);
        }

        private void WriteCSharpData(((List<CategoryData> lstcategories, List<EnumEntryData> lstenumentries) data, string title, string fileName, string filePath) group)
        {
            WriteToFileCSharp(group.data, group.title, group.fileName, group.filePath);
        }

    }
}
