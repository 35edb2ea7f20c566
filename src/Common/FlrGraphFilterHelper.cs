/*
 * Builds predicates that decide which fluorescence graph items stay on the result page.
 * getGraphFilter joins the target check from GetTargetSelectFilter and the well check from
 * GetWellSelectFilter with AND, and the target check runs first. getGraphFilterForStdCurve adds a
 * way through for wells listed as imported. The returned delegates capture the passed target and
 * collections, so changes to those lists show up on later calls. A null target, or a null or empty
 * well list, makes the matching check accept every item.
 */
using System;
using System.Collections.Generic;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Controls;

namespace PellaRa.BridaRa.View.UI.Common
{
    public class FlrGraphFilterHelper
    {
        /// <summary>
        /// 过滤FLR图库项，用于结果页面，过滤掉目前项目目标选择下不需要的图库项
        /// </summary>
        /// <param name="selectedItem">选中的项目目标，为NULL时视为全部选中</param>
        /// <param name="SelectedWell">选中的井指标集合</param>
        /// <returns></returns>
        public static Func<FlrGraphModel, bool> getGraphFilter(
            TargetSelectItem selectedItem,
            IList<WellViewModel> SelectedWell)
        {
            Func<FlrGraphModel, bool> filterByWell;
            Func<FlrGraphModel, bool> flrFilter = fgvm =>
             {
                 // Both inner filters are rebuilt from the captured arguments on every call of the
                 // predicate; the outer filterByWell local is shared by all those calls.
                 Func<FlrGraphModel, bool> filterByTarget = GetTargetSelectFilter(selectedItem);
                 if(!filterByTarget(fgvm))
                 {
                     return false;
                 }

                 filterByWell = GetWellSelectFilter(SelectedWell);
                 return filterByWell(fgvm);
             };
            return flrFilter;
        }

        /// <summary>
        /// 过滤FLR图库项，用于结果页面，过滤掉目前项目目标选择下不需要的图库项
        /// </summary>
        /// <param name="selectedItem">选中的项目目标，为NULL时视为全部选中</param>
        /// <param name="SelectedWell">选中的井指标集合</param>
        /// <returns></returns>
        public static Func<FlrGraphModel, bool> getGraphFilterForStdCurve(
            TargetSelectItem selectedItem,
            IList<WellViewModel> SelectedWell,
            List<int> importedWellIndex)
        {
            Func<FlrGraphModel, bool> filterByWell;
            Func<FlrGraphModel, bool> flrFilter = fgvm =>
             {
                 Func<FlrGraphModel, bool> filterByTarget = GetTargetSelectFilter(selectedItem);
                 if(!filterByTarget(fgvm))
                 {
                     return false;
                 }

                 // Items without well info are rejected before the well check, because the
                 // imported-index test below reads WellInfo.WellIndex.
                 if(fgvm.WellInfo == null)
                 {
                     return false;
                 }
                 filterByWell = GetWellSelectFilter(SelectedWell);
                 // Either way passes: selected wells {1,2} with imported {5} accept indices 1, 2
                 // and 5. An empty well selection accepts every item that has well info.
                 return filterByWell(fgvm)
                         || (importedWellIndex != null && importedWellIndex.Contains(fgvm.WellInfo.WellIndex));
             };
            return flrFilter;
        }

        /// <summary>
        /// 获取项目目标图库项过滤委托
        /// </summary>
        /// <param name="selectedItem"></param>
        /// <returns></returns>
        public static Func<FlrGraphModel, bool> GetTargetSelectFilter(TargetSelectItem selectedItem)
        {
            // 判断图库Model和通道选择项中的Detector的Name即可过滤
            Func<FlrGraphModel, bool> filter = fgvm =>
            {
                bool result = false;
                // The cases are tested in order: no selection or IsAll accepts everything, then
                // single assay, then single detector.
                if (selectedItem == null)
                {
                    result = true;
                }
                else
                {
                    if (selectedItem.IsAll)//选择所有检测目标
                    {
                        result = true;
                    }
                    else if (selectedItem.IsAssay)//选择了单个项目
                    {
                        // In assay mode, items that have no assay always pass.
                        if (fgvm.Assay == null)//没有项目的实验 目前方案设计界面 清除了项目后，图库会变为空
                        {
                            result = true;
                        }
                        else
                        {
                            // When both assay names are blank, the item matches on detector name
                            // plus dye name; otherwise it matches on detector name plus assay
                            // name, so a blank name never equals a named assay.
                            if (string.IsNullOrWhiteSpace(fgvm.Assay.Name) && string.IsNullOrWhiteSpace(selectedItem.Assay.Name))
                            {
                                result = fgvm.Assay.Detector.Name == selectedItem.Assay.Detector.Name && fgvm.Assay.DyeName == selectedItem.Assay.DyeName;
                            }
                            else
                            {
                                result = fgvm.Assay.Detector.Name == selectedItem.Assay.Detector.Name && fgvm.Assay.Name == selectedItem.Assay.Name;//判断检测通道和项目名称
                            }
                        }
                    }
                    else if (fgvm.Assay == null || (selectedItem.IsDetector && fgvm.Assay.Detector.Name == selectedItem.Detector.Name))//选择了单个检测通道目标 or 没有项目目标
                    {
                        result = true;
                    }
                }
                return result;
            };

            return filter;
        }

        /// <summary>
        /// 获取选中井指标的过滤Filter
        /// </summary>
        /// <param name="SelectedWell"></param>
        /// <returns></returns>
        public static Func<FlrGraphModel, bool> GetWellSelectFilter(IList<WellViewModel> SelectedWell)
        {
            Func<FlrGraphModel, bool> filter = fgvm =>
            {
                bool result = false;
                // A null or empty selection means no well restriction.
                if (SelectedWell == null || SelectedWell.Count == 0)
                {
                    result = true;
                }
                else
                {
                    // Linear scan that stops at the first matching WellIndex; with wells selected,
                    // an item lacking WellInfo never matches.
                    foreach (WellViewModel w in SelectedWell)
                    {
                        if (fgvm.WellInfo != null && fgvm.WellInfo.WellIndex == w.WellIndex)
                        {
                            result = true;
                            break;
                        }
                    }
                }

                return result;
            };

            return filter;
        }
    }
}
