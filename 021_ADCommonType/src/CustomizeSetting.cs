/*
 * Describes one setting of a test item whose value, whatever the type, is kept in one Int64: the
 * entry index for a pull-down, 1 or 0 for a check box, and the number itself for the inputs. Each
 * constructor fills a different subset of fields, and the copy constructor duplicates a whole
 * setting. AddValidationCheckRule appends comparison rules against other settings, but only after
 * checking that both sides can be compared.
 */
using System;
using System.Collections.Generic;

namespace ADCommonType
{
    /// <summary>
    /// One user-adjustable parameter of a test item: a pull-down list, an integer / 64-bit input
    /// or a check box, with its current value and optional validation rules against other settings.
    /// </summary>
    public class CustomizeSetting
    {
        public enum Type
        {
            PullDown_Menus = 0,
            Input_Interge,
            Check_Box,
            Input_Int64,
        }

        public Type m_ParameterType;
        public List<string> m_SettingList;
        public string m_Description = string.Empty;
        public string m_Unit = string.Empty;
        /// <summary>
        /// Starts at 0, so a pull-down with no value set selects its first entry and a check box
        /// starts unchecked.
        /// </summary>
        private Int64 m_ParameterValue = 0;
        public Int64 m_MaxParameter = -1;
        public Int64 m_MinParameter = -1;

        private Boolean m_bShowsOnUI = true;
        private List<CustomizeSettingValidateRelation> m_ValidateRelationList = new List<CustomizeSettingValidateRelation>();

        /// <summary>
        /// The setting list and rule list are new lists, so adding to the copy leaves the source
        /// unchanged, although the entries in them are the source's own entries.
        /// </summary>
        public CustomizeSetting(CustomizeSetting source)
        {
            m_Description = source.m_Description;
            if (source.m_SettingList != null)
            {
                // A null list in the source stays null in the copy.
                m_SettingList = new List<string>(source.m_SettingList);
            }
            m_ParameterType = source.m_ParameterType;
            m_Unit = source.m_Unit;
            m_ParameterValue = source.GetParameterValue64();
            m_bShowsOnUI = source.AllowUIShowsSetting;
            m_MaxParameter = source.m_MaxParameter;
            m_MinParameter = source.m_MinParameter;
            m_ValidateRelationList = new List<CustomizeSettingValidateRelation>(source.m_ValidateRelationList);
        }

        /// <summary>
        /// Leaves the value at 0 and the setting list null.
        /// </summary>
        public CustomizeSetting(Type type, string description, string unit)
        {
            m_ParameterType = type;
            m_Description = description;
            m_Unit = unit;
        }

        /// <summary>
        /// Pull-down menu setting; the value is the index of the chosen entry.
        /// </summary>
        public CustomizeSetting(string description, List<string> settingList)
        {
            m_ParameterType = Type.PullDown_Menus;
            m_Description = description;
            // The caller's list is kept, not copied, so later changes to it show up here.
            m_SettingList = settingList;
        }

        public CustomizeSetting(Type type, string description, bool allowUIShows, bool defaultValue)
        {
            m_ParameterType = type;
            m_Description = description;
            m_bShowsOnUI = allowUIShows;
            // true becomes 1 and false becomes 0.
            m_ParameterValue = defaultValue ? 1 : 0;
        }

        public void SetParameterValue(int value)
        {
            m_ParameterValue = value;
        }

        public void SetParameterValue(Int64 value_i64)
        {
            m_ParameterValue = value_i64;
        }

        public int GetParameterValue()
        {
            // The cast drops the upper 32 bits, so 4294967297 (2^32 + 1) comes back as 1.
            return (int)m_ParameterValue;
        }

        public long GetParameterValue64()
        {
            return m_ParameterValue;
        }

        public Boolean AllowUIShowsSetting
        {
            set { m_bShowsOnUI = value; }
            get { return m_bShowsOnUI; }
        }

        /// <summary>
        /// Adds the rule (this setting) operator (operandB); only integer settings can be related.
        /// </summary>
        public bool AddValidationCheckRule(CustomizeSetting operandB, CustomizeSettingValidateRelation.Compare_Operator compareOperator)
        {
            CustomizeSettingValidateRelation relation = new CustomizeSettingValidateRelation(operandB, compareOperator);
            // The operator is checked first, then this setting, then operandB; when the result is
            // false the list is left as it was. The same rule added twice is stored twice.
            if (compareOperator == CustomizeSettingValidateRelation.Compare_Operator.UNKNOWN ||
                !relation.IsCustomizeSettingComparable(this) || !relation.IsCustomizeSettingComparable(operandB))
            {
                LogDebug.Log.i("[CustomizeSetting] AddValidationCheckRule(): the rule cannot be added for " + m_Description);
                return false;
            }
            m_ValidateRelationList.Add(relation);
            return true;
        }
    }
}
