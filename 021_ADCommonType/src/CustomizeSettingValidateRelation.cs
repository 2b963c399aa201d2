using System;

namespace ADCommonType
{
    /// <summary>
    /// The class is used to validate the relation of the two CustomizeSettings
    /// </summary>
    public class CustomizeSettingValidateRelation
    {
        /// <summary>
        /// Composition is like
        /// If (Operand A[source] Operator Operand B[desitiation]) then A is valid; else A is invalid.
        /// m_Operator:
        ///     GT => Greater than
        ///     LT => Less than
        ///     GTEQ => Greater than or equal to
        ///     LTEQ => Less than Or Equal to
        ///     EQ => Equal to
        /// Example:
        /// (VsyncFrequencyPD_45deg_const_Max GTEQ VsyncFrequencyPD_45deg_const_Min) => If (VsyncFrequencyPD_45deg_const_Max) GTEQ (VsyncFrequencyPD_45deg_const_Min) then VsyncFrequencyPD_45deg_const_Max is Valid; else VsyncFrequencyPD_45deg_const_Max is invalid.
        /// </summary>
        public enum Compare_Operator
        {
            GT,
            LT,
            GTEQ,
            LTEQ,
            EQ,
            /// <summary>
            /// UNKNOWN is -1 so the five real operators keep the values 0 to 4; any value outside
            /// those five falls to the default branches and yields CANNOT_CHECK or " is unknown ".
            /// </summary>
            UNKNOWN = -1,
        }

        /// <summary>
        /// Indicates the result of the compared parameter setting.
        /// </summary>
        public enum Compare_Result
        {
            VALID,
            INVALID,
            CANNOT_CHECK,
            OPERAND_NULL,
            UNKNOWN = -1
        }

        /// <summary>
        /// Operand A is not stored here; it is passed on each call, so one relation can be checked
        /// against many settings that share the same operand B.
        /// </summary>
        public Compare_Operator m_Operator;
        public CustomizeSetting m_OperandB;

        public CustomizeSettingValidateRelation(CustomizeSetting _operandB , Compare_Operator _operator)
        {
            m_OperandB = _operandB;
            m_Operator = _operator;
        }

        /// <summary>
        /// To check whether the compared customize setting can be validated.
        /// If the input type of the compared parameters is the integer, then the result is true.
        /// </summary>
        /// <param name="operand"></param>
        /// <returns></returns>
        public bool IsCustomizeSettingComparable(CustomizeSetting operand)
        {
            // A null operand counts as not comparable, so callers get CANNOT_CHECK rather than a
            // null dereference.
            bool bCheck = false;

            if (operand == null)
            {
                return bCheck;
            }

            if((operand.m_ParameterType == CustomizeSetting.Type.Input_Int64) ||
               (operand.m_ParameterType == CustomizeSetting.Type.Input_Interge))
            {                
                bCheck = true;              
            }

            return bCheck;
        }

        /// <summary>
        /// Get the parameter value of the customize setting
        /// </summary>
        /// <param name="operand"></param>
        /// <returns></returns>
        public long GetParameterValue(CustomizeSetting operand)
        {
            // Only Input_Interge uses GetParameterValue(); every other type is read as 64-bit, so
            // callers must check IsCustomizeSettingComparable first or a non-integer setting is
            // read through GetParameterValue64().
            long m_ParameterValue = -1;
            if (operand.m_ParameterType == CustomizeSetting.Type.Input_Interge)
            {
                m_ParameterValue = operand.GetParameterValue();
            }
            else
            {
                m_ParameterValue = operand.GetParameterValue64();
            }
            return m_ParameterValue;
        }

        /// <summary>
        /// To print the operator in the log message.
        /// </summary>
        /// <param name="_OP"></param>
        /// <returns></returns>
        public string GetStringValueOfOperator(Compare_Operator _OP)
        {
            string strOperator = string.Empty;

            switch(_OP)
            {
                case Compare_Operator.GT:
                    strOperator = " should be greater than ";
                    break;
                case Compare_Operator.LT:
                    strOperator = " should be less than ";
                    break;
                case Compare_Operator.GTEQ:
                    strOperator = " should be greater than or equal to ";
                    break;
                case Compare_Operator.LTEQ:
                    strOperator = " should be less than or equal to ";
                    break;
                case Compare_Operator.EQ:
                    strOperator = " should be equal to ";
                    break;
                case Compare_Operator.UNKNOWN:
                default:
                        strOperator = " is unknown ";
                    break;
            }

            return strOperator;
        }

        /// <summary>
        /// To compare the customize parameter.
        /// *If the customize parameter is not the integer value, then directly return the CANNOT_CHECK result.
        /// *If the comparator is the UNKNOWN, then directly return the CANNOT_CHECK result.
        /// </summary>
        /// <param name="operandA"></param>
        /// <param name="iOperandB"></param>
        /// <returns></returns>
        public Compare_Result CompareCustomizeSetting(CustomizeSetting operandA, long iOperandB = -1)
        {
            // Stays UNKNOWN only when an exception is caught, so UNKNOWN in the result signals a
            // failure during the check.
            Compare_Result m_CompareResult = Compare_Result.UNKNOWN;
            try
            {
                if (IsCustomizeSettingComparable(operandA) == false)
                {
                    LogDebug.Log.i("[CustomizeSettingValidateRelation]CompareCustomizeSetting(): the operand A cannot be checked due to the parameter type is not the integer value.");
                    return Compare_Result.CANNOT_CHECK;
                }

                // m_OperandB is only required to be comparable when no literal B value was given.
                if(iOperandB < 0 && IsCustomizeSettingComparable(m_OperandB) == false)
                {
                    LogDebug.Log.i("[CustomizeSettingValidateRelation]CompareCustomizeSetting(): the operand B cannot be checked due to the parameter type is not the integer value.");
                    return Compare_Result.CANNOT_CHECK;
                }

                long m_iOperandA_Value = GetParameterValue(operandA);
                long m_iOperandB_Value = -1;

                if(iOperandB < 0)
                {
                    // Int and Int64 settings are not mixed even though both read into a long; a
                    // type mismatch is reported as CANNOT_CHECK.
                    if (operandA.m_ParameterType != m_OperandB.m_ParameterType)
                    {
                        LogDebug.Log.i("[CustomizeSettingValidateRelation]CompareCustomizeSetting(): the operand A and B cannot be compared due to the parameter type are inconsistent: A => " + operandA.m_ParameterType.ToString() + ", B => " + m_OperandB.m_ParameterType.ToString());
                        return Compare_Result.CANNOT_CHECK;
                    }
                    m_iOperandB_Value = GetParameterValue(m_OperandB);
                }
                else
                {
                    m_iOperandB_Value = iOperandB;
                }

                // Delegates to the long overload, which also rejects negative values, so a setting
                // whose value is below zero ends as CANNOT_CHECK too.
                m_CompareResult = CompareCustomizeSetting(m_iOperandA_Value, m_iOperandB_Value);
            }
            catch(Exception e)
            {
                LogDebug.Log.e("[CustomizeSettingValidateRelation]CompareCustomizeSetting(): Exception => " + e.ToString());
            }

            return m_CompareResult;
        }

        /// <summary>
        /// To compare the customize parameter.
        /// </summary>
        /// <param name="iOperandA"></param>
        /// <param name="iOperandB"></param>
        /// <returns></returns>
        public Compare_Result CompareCustomizeSetting(long iOperandA, long iOperandB)
        {
            Compare_Result m_CompareResult = Compare_Result.UNKNOWN;
            try
            {
                // Negative values are treated as "no value", so a rule can never check a
                // legitimately negative setting; e.g. A = -5 with GT 0 gives CANNOT_CHECK, not
                // INVALID.
                if (iOperandA < 0)
                {
                    LogDebug.Log.i("[CustomizeSettingValidateRelation]CompareCustomizeSetting(): the operand A cannot be checked due to the parameter type is not the integer value.");
                    return Compare_Result.CANNOT_CHECK;
                }

                if (iOperandB < 0)
                {
                    LogDebug.Log.i("[CustomizeSettingValidateRelation]CompareCustomizeSetting(): the operand B cannot be checked due to the parameter type is not the integer value.");
                    return Compare_Result.CANNOT_CHECK;
                }

                // Defaults to INVALID once both operands are known; each case only upgrades to
                // VALID when its condition holds, e.g. A = 10, B = 10 gives VALID for GTEQ and
                // INVALID for GT.
                m_CompareResult = Compare_Result.INVALID;

                switch (m_Operator)
                {
                    case Compare_Operator.EQ:
                        if (iOperandA == iOperandB)
                            m_CompareResult = Compare_Result.VALID;
                        break;
                    case Compare_Operator.LT:
                        if (iOperandA < iOperandB)
                            m_CompareResult = Compare_Result.VALID;
                        break;
                    case Compare_Operator.GT:
                        if (iOperandA > iOperandB)
                            m_CompareResult = Compare_Result.VALID;
                        break;
                    case Compare_Operator.GTEQ:
                        if (iOperandA >= iOperandB)
                            m_CompareResult = Compare_Result.VALID;
                        break;
                    case Compare_Operator.LTEQ:
                        if (iOperandA <= iOperandB)
                            m_CompareResult = Compare_Result.VALID;
                        break;
                    default:
                        {
                            LogDebug.Log.i("[CustomizeSettingValidateRelation]CompareCustomizeSetting(): Operator is invalid => " + m_Operator.ToString());
                            m_CompareResult = Compare_Result.CANNOT_CHECK;
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                LogDebug.Log.e("[CustomizeSettingValidateRelation]CompareCustomizeSetting(): Exception => " + e.ToString());
            }

            return m_CompareResult;
        }
    }
}
