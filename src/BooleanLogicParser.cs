/*
 * Turns a condition string into a bool in two passes: Tokenizer scans characters into Tokens, then
 * Parser evaluates them by recursive descent, one method per precedence level, each calling the
 * next tighter one down to ParsePrimary. Operands travel as a boxed bool or float until ParseNot
 * demands a bool, so numbers count only as comparison operands. Parse resets the read position, so
 * a Parser can evaluate its tokens again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Evaluates the rule strings of BusinessRules once their placeholders are replaced: true/false
/// (any case), numbers, the comparisons == != &lt; &gt; &lt;= &gt;=, not/!, and/&amp;&amp;,
/// or/||, and parentheses. Comparisons bind tightest, then not, then and, then or. A "{...}"
/// placeholder that is still unresolved reads as false. Malformed input throws.
/// </summary>
public static class BooleanLogicParser
{
	/// <summary>
	/// Equal through GreaterEqual must stay the last members: ParseComparison spots an operator by
	/// testing the type against Equal.
	/// </summary>
	public enum TokenType
	{
		True,
		False,
		Number,
		And,
		Or,
		Not,
		Open,
		Close,
		Equal,
		NotEqual,
		Less,
		Greater,
		LessEqual,
		GreaterEqual
	}

	public class Token
	{
		public TokenType Type;
		public float Number;

		public Token(TokenType type, float number = 0f)
		{
			Type = type;
			Number = number;
		}
	}

	public class Tokenizer
	{
		string text;

		public Tokenizer(string text)
		{
			this.text = text;
		}

		public IEnumerable<Token> Tokenize()
		{
			List<Token> tokens = new List<Token>();
			int i = 0;
			while (i < text.Length)
			{
				char c = text[i];
				char next = i + 1 < text.Length ? text[i + 1] : '\0';
				if (char.IsWhiteSpace(c))
				{
					i++;
				}
				else if (c == '(' || c == ')')
				{
					tokens.Add(new Token(c == '(' ? TokenType.Open : TokenType.Close));
					i++;
				}
				else if (c == '{')
				{
					// Everything up to the first closing brace becomes one False token, so an
					// unresolved "{x} == 3" throws as a bool compared with a number.
					int end = text.IndexOf('}', i);
					if (end == -1)
						throw new FormatException("Unclosed placeholder at " + i);
					tokens.Add(new Token(TokenType.False));
					i = end + 1;
				}
				else if (c == '&' || c == '|')
				{
					tokens.Add(new Token(c == '&' ? TokenType.And : TokenType.Or));
					i += next == c ? 2 : 1;
				}
				else if (c == '!' || c == '=' || c == '<' || c == '>')
				{
					// A lone '=' gives Equal just as "==" does, in the same way that '&' and '|'
					// work single or doubled.
					bool withEqual = next == '=';
					if (c == '!')
						tokens.Add(new Token(withEqual ? TokenType.NotEqual : TokenType.Not));
					else if (c == '=')
						tokens.Add(new Token(TokenType.Equal));
					else if (c == '<')
						tokens.Add(new Token(withEqual ? TokenType.LessEqual : TokenType.Less));
					else
						tokens.Add(new Token(withEqual ? TokenType.GreaterEqual : TokenType.Greater));
					i += withEqual ? 2 : 1;
				}
				else if (char.IsDigit(c) || c == '.' || (c == '-' && (char.IsDigit(next) || next == '.')))
				{
					// "-.5>=0" yields Number -0.5, GreaterEqual, Number 0. A second dot, as in
					// "1.2.3", makes float.Parse throw FormatException.
					int start = i++;
					while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.'))
						i++;
					tokens.Add(new Token(TokenType.Number, float.Parse(text.Substring(start, i - start), CultureInfo.InvariantCulture)));
				}
				else if (char.IsLetter(c))
				{
					int start = i;
					while (i < text.Length && char.IsLetter(text[i]))
						i++;
					// Lowering makes TRUE and True match. A word ends at any non-letter, so
					// "true1" splits into True and Number.
					string word = text.Substring(start, i - start).ToLowerInvariant();
					if (word == "true")
						tokens.Add(new Token(TokenType.True));
					else if (word == "false")
						tokens.Add(new Token(TokenType.False));
					else if (word == "and")
						tokens.Add(new Token(TokenType.And));
					else if (word == "or")
						tokens.Add(new Token(TokenType.Or));
					else if (word == "not")
						tokens.Add(new Token(TokenType.Not));
					else
						throw new FormatException("Unknown word \"" + word + "\"");
				}
				else
				{
					throw new FormatException("Unexpected character '" + c + "' at " + i);
				}
			}
			return tokens;
		}
	}

	public class Parser
	{
		List<Token> tokens;
		int position;

		public Parser(IEnumerable<Token> tokens)
		{
			this.tokens = new List<Token>(tokens);
		}

		public bool Parse()
		{
			position = 0;
			bool result = ParseOr();
			// Leftover tokens throw, as in "true false" or "1 < 2 < 3", whose second operator no
			// level accepts.
			if (position != tokens.Count)
				throw new FormatException("Unexpected token " + tokens[position].Type);
			return result;
		}

		bool Accept(TokenType type)
		{
			if (position < tokens.Count && tokens[position].Type == type)
			{
				position++;
				return true;
			}
			return false;
		}

		Token Next()
		{
			if (position >= tokens.Count)
				throw new FormatException("Unexpected end of condition");
			return tokens[position++];
		}

		bool ParseOr()
		{
			bool result = ParseAnd();
			while (Accept(TokenType.Or))
				result = ParseAnd() | result;
			return result;
		}

		bool ParseAnd()
		{
			bool result = ParseNot();
			while (Accept(TokenType.And))
				result = ParseNot() & result;
			return result;
		}

		bool ParseNot()
		{
			if (Accept(TokenType.Not))
				return !ParseNot();
			object value = ParseComparison();
			// A bare number, even one in parentheses, ends here with an exception.
			if (!(value is bool))
				throw new FormatException("A number is not a condition");
			return (bool)value;
		}

		object ParseComparison()
		{
			object left = ParsePrimary();
			if (position >= tokens.Count || tokens[position].Type < TokenType.Equal)
				return left;
			TokenType op = Next().Type;
			object right = ParsePrimary();
			// Two bools compare only for equality: "true == (1 < 2)" is true, while "true < false"
			// throws below.
			if (left is bool && right is bool && (op == TokenType.Equal || op == TokenType.NotEqual))
				return ((bool)left == (bool)right) == (op == TokenType.Equal);
			if (!(left is float) || !(right is float))
				throw new FormatException("Comparison " + op + " needs two numbers");
			float a = (float)left;
			float b = (float)right;
			switch (op)
			{
				case TokenType.Equal:
					return a == b;
				case TokenType.NotEqual:
					return a != b;
				case TokenType.Less:
					return a < b;
				case TokenType.Greater:
					return a > b;
				case TokenType.LessEqual:
					return a <= b;
				default:
					return a >= b;
			}
		}

		object ParsePrimary()
		{
			Token token = Next();
			switch (token.Type)
			{
				case TokenType.True:
					return true;
				case TokenType.False:
					return false;
				case TokenType.Number:
					return token.Number;
				case TokenType.Open:
					// A parenthesized group always yields a bool, so "(1) < 2" throws instead of
					// comparing.
					bool value = ParseOr();
					if (!Accept(TokenType.Close))
						throw new FormatException("Missing )");
					return value;
				default:
					throw new FormatException("Unexpected token " + token.Type);
			}
		}
	}
}
