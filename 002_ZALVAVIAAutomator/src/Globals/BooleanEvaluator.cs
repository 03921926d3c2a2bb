using System;
using System.Collections.Generic;
using System.Text;

namespace ZALVAVIA.Automator.Globals
{
    /// <summary>
    /// Evaluates the resolved condition of a rule or step, e.g. " True  and not ( False or true )".
    /// Operands are true/false (any case; yes/no and 1/0 as Misc.BoolFromString reads them);
    /// operators are not/!, and/&amp;&amp;/&amp;, or/||/|, xor/^ and ==/!= between boolean
    /// values, with parentheses. Precedence: not, then ==/!=, and, xor, or. An empty
    /// expression is true; anything else throws a FormatException.
    /// </summary>
    public static class BooleanEvaluator
    {
        public static bool Evaluate(string expression)
        {
            var tokens = Tokenize(expression ?? "");
            if (tokens.Count == 0)
                return true;

            var position = 0;
            var result = ParseOr(tokens, ref position, expression);
            if (position != tokens.Count)
                throw new FormatException($"Unexpected '{tokens[position]}' in condition: {expression}");
            return result;
        }

        private static List<string> Tokenize(string expression)
        {
            var tokens = new List<string>();
            var i = 0;
            while (i < expression.Length)
            {
                var c = expression[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }

                if (c == '(' || c == ')' || c == '^')
                {
                    tokens.Add(c.ToString());
                    i++;
                    continue;
                }

                if (c == '&' || c == '|' || c == '=' || c == '!')
                {
                    var two = i + 1 < expression.Length ? expression.Substring(i, 2) : null;
                    if (two == "&&" || two == "||" || two == "==" || two == "!=")
                    {
                        tokens.Add(two);
                        i += 2;
                    }
                    else
                    {
                        tokens.Add(c.ToString());
                        i++;
                    }
                    continue;
                }

                var word = new StringBuilder();
                while (i < expression.Length && (char.IsLetterOrDigit(expression[i]) || expression[i] == '_'))
                    word.Append(expression[i++]);
                if (word.Length == 0)
                    throw new FormatException($"Unexpected '{c}' in condition: {expression}");
                tokens.Add(word.ToString());
            }
            return tokens;
        }

        private static bool Is(List<string> tokens, int position, params string[] operators)
        {
            if (position >= tokens.Count)
                return false;
            foreach (var op in operators)
            {
                if (string.Equals(tokens[position], op, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        private static bool ParseOr(List<string> tokens, ref int position, string expression)
        {
            var result = ParseXor(tokens, ref position, expression);
            while (Is(tokens, position, "or", "||", "|"))
            {
                position++;
                var right = ParseXor(tokens, ref position, expression);
                result = result || right;
            }
            return result;
        }

        private static bool ParseXor(List<string> tokens, ref int position, string expression)
        {
            var result = ParseAnd(tokens, ref position, expression);
            while (Is(tokens, position, "xor", "^"))
            {
                position++;
                result ^= ParseAnd(tokens, ref position, expression);
            }
            return result;
        }

        private static bool ParseAnd(List<string> tokens, ref int position, string expression)
        {
            var result = ParseEquality(tokens, ref position, expression);
            while (Is(tokens, position, "and", "&&", "&"))
            {
                position++;
                var right = ParseEquality(tokens, ref position, expression);
                result = result && right;
            }
            return result;
        }

        private static bool ParseEquality(List<string> tokens, ref int position, string expression)
        {
            var result = ParseUnary(tokens, ref position, expression);
            while (Is(tokens, position, "==", "!="))
            {
                var equal = tokens[position++] == "==";
                var right = ParseUnary(tokens, ref position, expression);
                result = equal ? result == right : result != right;
            }
            return result;
        }

        private static bool ParseUnary(List<string> tokens, ref int position, string expression)
        {
            if (position >= tokens.Count)
                throw new FormatException($"Condition ends too early: {expression}");

            if (Is(tokens, position, "not", "!"))
            {
                position++;
                return !ParseUnary(tokens, ref position, expression);
            }

            if (tokens[position] == "(")
            {
                position++;
                var result = ParseOr(tokens, ref position, expression);
                if (!Is(tokens, position, ")"))
                    throw new FormatException($"Missing ')' in condition: {expression}");
                position++;
                return result;
            }

            var operand = tokens[position++].ToLowerInvariant();
            switch (operand)
            {
                case "true":
                case "yes":
                case "1":
                    return true;
                case "false":
                case "no":
                case "0":
                    return false;
                default:
                    throw new FormatException($"'{operand}' is not a boolean value in condition: {expression}");
            }
        }
    }
}
