/*
 * Builds SQL text fragments from column lists by pairing each column with a parameter name. When a
 * column is both set and matched in an UPDATE, ToWhereString gives the condition its own W_
 * parameter name, and GetCUDParameters in BuilderBase creates parameters under the same names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QWPlatform.SystemLibrary
{
    /// <summary>
    /// 列表扩展方法：把列名列表拼成SQL片段
    /// </summary>
    public static class ListExtensions
    {
        /// <summary>
        /// 同时出现在SET中的条件列，其条件参数名的前缀
        /// </summary>
        public const String WhereParameterPrefix = "W_";

        /// <summary>
        /// 用分隔符连接各项，每项前加前缀，如 "@ID,@NAME"
        /// </summary>
        public static String ToSplitString(this List<String> list, String separator, String prefix)
        {
            // An empty list gives an empty string.
            return String.Join(separator, list.Select(item => prefix + item));
        }

        /// <summary>
        /// 生成SET片段，如 "ID=@ID,NAME=@NAME"
        /// </summary>
        public static String ToUpdateSetString(this List<String> list, String separator, String prefix)
        {
            // Each column's parameter carries the column's own name, so callers must bind
            // parameters named prefix plus column, as GetCUDParameters does with "@".
            return String.Join(separator, list.Select(item => item + "=" + prefix + item));
        }

        /// <summary>
        /// 生成WHERE片段，如 " WHERE ID=@ID AND NAME=@NAME"；列表为空时返回空串
        /// </summary>
        public static String ToWhereString(this List<String> list, String separator, String prefix)
        {
            // With an empty set-column list, no condition gets the W_ prefix.
            return list.ToWhereString(new List<String>(), separator, prefix);
        }

        /// <summary>
        /// 生成WHERE片段；同时出现在SET列中的条件列使用自己的参数名（加WhereParameterPrefix）
        /// </summary>
        public static String ToWhereString(this List<String> list, List<String> setColumns, String separator, String prefix)
        {
            // With no conditions, UPDATE_TEXT and DELETE_TEXT end without a WHERE clause and
            // affect every row.
            if (list.Count == 0)
            {
                return String.Empty;
            }

            // For example, ["AGE"] with set columns ["AGE","NAME"], " AND " and "@" gives " WHERE
            // AGE=@W_AGE", so the old and new AGE values bind separately. The leading space lets
            // the fragment follow the table or SET text directly.
            return " WHERE " + String.Join(separator, list.Select(item =>
                item + "=" + prefix + (setColumns.Contains(item) ? WhereParameterPrefix + item : item)));
        }
    }
}
