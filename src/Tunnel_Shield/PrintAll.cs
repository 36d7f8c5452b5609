/*
 * Turns an object's public instance properties into indented text. PrintProperties reads each
 * property by reflection and passes its value to AppendValue, which writes strings and primitives
 * as they are, walks collections item by item with deeper indentation, and writes any other object
 * through ToString.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Text;

namespace SelneRa.Tunnel_Shield
{
    public class PrintAll
    {

        /// <summary>
        /// 打印对象的所有属性及其值
        /// </summary>
        /// <param name="obj">目标对象</param>
        public string PrintProperties(object obj)
        {
            StringBuilder sb = new StringBuilder();

            // 获取对象的所有 public 实例属性
            PropertyInfo[] properties = obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

            foreach (var property in properties)
            {
                try
                {
                    // The value is read before the name is written, so a property whose getter
                    // throws, or an indexer that needs arguments, shows only the catch message.
                    object value = property.GetValue(obj);
                    sb.Append($"{property.Name}: ");

                    // 判断值类型并递归打印
                    AppendValue(value, sb);
                }
                catch (Exception ex)
                {
                    sb.AppendLine($"无法读取 ({ex.Message})");
                }
            }
            return sb.ToString();
        }
       
        /// <summary>
        /// 递归打印值内容
        /// </summary>
        /// <param name="value">属性值</param>
        /// <param name="sb">字符串构建器</param>
        /// <param name="depth">缩进深度</param>
        private void AppendValue(object value, StringBuilder sb, int depth = 0)
        {
            if (value == null)
            {
                sb.AppendLine("null");
                return;
            }

            // Strings are checked before IEnumerable so they print whole instead of character by
            // character.
            if (value is string || value.GetType().IsPrimitive)
            {
                sb.AppendLine($"{value}");
            }
            else if (value is IEnumerable enumerable)
            {
                // 如果是集合类型
                string indent = new string(' ', depth * 2);
                sb.AppendLine("[");

                bool empty = true;
                foreach (var item in enumerable)
                {
                    empty = false;
                    sb.Append(indent + "  - ");
                    AppendValue(item, sb, depth + 1);
                }

                // An empty collection gets a marker line with a fixed two-space indent instead of
                // the depth-based closing bracket.
                sb.AppendLine(empty ? "  空集合 ]" : indent + "]");
            }
            else
            {
                sb.AppendLine($"{value}");
            }
        }
    }
}
