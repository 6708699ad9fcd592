namespace AldaTec.Query
{
	using System;
	using System.Collections.Generic;

	using AldaTec.Text;
	using AldaTec.Diagnostics;

	/// <summary>
	/// <see cref="QueryParser"/> provides a mechanism used to compile string-based versions of
	/// expressions into a <see cref="QueryExpression"/> instance.
	/// </summary>
	public sealed class QueryParser
	{
		private static readonly ILog Log = LogManager.GetLogger();

		#region Constructors

		public QueryParser() { }

		#endregion // Constructors

		#region Operators

		internal QueryExpression Parse(string expression)
		{
			// The context starts with a bottom expression state that accepts whitespace and the
			// start of tokens.
			var doc = new CompilerContext();
			int i = 0;
			char c = ' ';
			// A null input throws here before any parsing. An empty input skips the loop and
			// returns a null result.
			var chars = expression.ToCharArray();
			while (i < chars.Length)
			{
				// This test cannot be true because the loop condition already checks it.
				if (i >= chars.Length)
				{
					break;
				}

				c = chars[i++];
				// Line breaks are dropped, not treated as separators, so "a\nb" is read as the
				// single keyword "ab". They also do not advance the reported position.
				if (c == '\r' || c == '\n')
				{
					continue;
				}

				doc.Parse(c);
			}

			// End of input finishes every state still on the stack from the top down, so a word
			// still being read is appended before the bottom state is reached.
			doc.Parse();
			return doc.Result;
		}

		#endregion // Operators

		#region Nested Types

		/// <summary>
		/// Defines a helper that is used to contain compiler context that 
		/// is necessary to parse a query string.
		/// </summary>
		private class CompilerContext
		{
			#region Variables

			private Stack<ParseState> state;
			private QueryExpression result;
			private QueryCompositeExpression current;
			private int position;

			#endregion // Variables

			#region Constructors

			internal CompilerContext()
			{
				this.state = new Stack<ParseState>();
				// The bottom state has an empty Finish, so popping it at the end adds nothing.
				this.state.Push(new ExpressionState());
			}

			#endregion // Constructors

			#region Properties

			internal ParseState State
			{
				get
				{
					return this.state.Peek();
				}

				// Replaces the top state. This assumes the stack is not empty.
				set
				{
					this.state.Pop();
					this.state.Push(value);
				}
			}

			internal int Position
			{
				get
				{
					return this.position;
				}
			}

			#endregion // Properties

			#region Operators

			internal void Push(ParseState state)
			{
				this.state.Push(state);
			}

			internal ParseState Pop()
			{
				return this.state.Pop();
			}

			internal void Parse(char c)
			{
				this.state.Peek().Accept(this, c);
				// Counts only the characters passed in, so the reported position does not count
				// any line breaks that were dropped.
				this.position++;
			}

			internal void Parse()
			{
				while (this.state.Count > 0)
				{
					this.state.Peek().Finish(this);
					this.state.Pop();
				}
			}

			#endregion Operators

			#region Properties

			internal QueryExpression Result
			{
				get
				{
					return this.result;
				}
			}

			/// <summary>
			/// Builds the tree from left to right. The first item becomes the root. A group keyword
			/// takes in whatever is built so far, and two plain items in a row are joined by an
			/// implicit AND.
			/// </summary>
			internal void Append(QueryExpression expr)
			{
				if (this.result == null)
				{
					this.result = expr;
				}
				else
				{
					if (this.current != null)
					{
						if (expr is QueryCompositeExpression)
						{
							var expression = (QueryCompositeExpression)expr;
							// The current group already has a left and right operand. The new
							// group takes the right operand as its first child and replaces it, so
							// a later operator binds to the nearest operand. For example, "a AND b
							// OR c" gives And(a, Or(b, c)).
							if (this.current.Count < 2)
							{
								this.current.Add(expr);
							}
							else
							{
								expression.Add(this.current[1]);
								this.current[1] = expression;
							}

							this.current = expression;
						}
						else
						{
							if (this.current.Count < 2)
							{
								this.current.Add(expr);
							}
							else
							{
								// A third plain item wraps the right operand with it in an AND.
								// For example, "a OR b c" gives Or(a, And(b, c)).
								var composite = new QueryAndExpression();
								composite.Add(this.current[1]);
								composite.Add(expr);
								this.current[1] = composite;
								this.current = composite;
							}
						}
					}
					else
					{
						// When there is no current group, the whole result so far becomes the left
						// operand of the new group.
						if (expr is QueryCompositeExpression)
						{
							var expression = (QueryCompositeExpression)expr;
							expression.Add(this.result);
							this.result = expression;
							this.current = expression;
						}
						else
						{
							var composite = new QueryAndExpression();
							composite.Add(this.result);
							composite.Add(expr);
							this.result = composite;
							this.current = composite;
						}
					}
				}
			}

			#endregion
		}

		/// <summary>
		/// Defines an abstract base type for a parser state.
		/// </summary>
		private abstract class ParseState
		{
			/// <summary>
			/// Accepts the specified character.
			/// </summary>
			/// <param name="context">The context.</param>
			/// <param name="c">The c.</param>
			internal abstract void Accept(CompilerContext context, char c);

			/// <summary>
			/// Finishes the specified context.
			/// </summary>
			/// <param name="context">The context.</param>
			internal abstract void Finish(CompilerContext context);

			/// <summary>
			/// Initializes a new instance of the <see cref="ParseState"/> class.
			/// </summary>
			protected ParseState()
			{
			}

			protected void Parse(CompilerContext context, char c)
			{
				// Spaces between tokens are ignored. Only a space counts as a separator; tabs fall
				// through to the error.
				if (c == ' ')
				{
					return;
				}

				if (char.IsLetterOrDigit(c))
				{
					// The new state is pushed above the expression state, and the first character
					// goes into the constructor.
					context.Push(new KeywordExpressionState(c));
				}
				else if (c == '"' || c == '\'')
				{
					context.Push(new QuotedKeywordExpressionState(c));
				}
				else
				{
					this.UnexpectedCharacterError(context, c);
				}
			}

			protected void UnexpectedCharacterError(CompilerContext context, char c)
			{
				// The position is the number of characters consumed before this one, counting from
				// zero.
				throw new QueryException(string.Format("Unexpected character '{0}' at {1}", c, context.Position));
			}
		}

		/// <summary>
		/// Defines a parse state that represents the innermost state of an expression clause.
		/// </summary>
		private class ExpressionState :
			ParseState
		{
			public ExpressionState()
			{
			}

			internal override void Accept(CompilerContext doc, char c)
			{
				this.Parse(doc, c);
			}

			internal override void Finish(CompilerContext doc)
			{
			}
		}

		/// <summary>
		/// Defines a state machine state that matches the keyword expression.
		/// </summary>
		private class KeywordExpressionState :
			ParseState
		{
			#region Variables

			private readonly StringBuffer value;
			/// <summary>
			/// Any of these characters ends the property name. Only the first one is kept as the
			/// operator, and a following '=' can extend it.
			/// </summary>
			private const string operators = @"!=<>:~";

			#endregion // Variables

			#region Constructors

			/// <summary>
			/// Initializes a new instance of the <see cref="KeywordExpressionState"/> class.
			/// </summary>
			/// <param name="c">The initial value of the state.</param>
			internal KeywordExpressionState(char c)
			{
				this.value = new StringBuffer();
				this.value.Append(c);
			}

			#endregion // Constructors

			#region Operators

			/// <summary>
			/// Accepts the specified character and continues the keyword parsing.
			/// </summary>
			/// <param name="context">The parser context.</param>
			/// <param name="c">The character to accept.</param>
			internal override void Accept(CompilerContext context, char c)
			{
				if (c == ' ')
				{
					// The word is checked for AND or OR before the state is replaced, so an
					// operator keyword never becomes a keyword expression.
					this.Parse(context, this.value.ToString());
					context.State = new ExpressionState();
				}
				else if (operators.IndexOf(c) >= 0)
				{
					context.State = new PropertyMatchOperatorState(this.value.ToString(), c);
				}
				else
				{
					this.value.Append(c);
				}
			}

			/// <summary>
			/// Finishes the operation.
			/// </summary>
			/// <param name="context">The definition.</param>
			internal override void Finish(CompilerContext context)
			{
				this.Parse(context, this.value.ToString());
			}

			private void Parse(CompilerContext context, string keyword)
			{
				// Operator words must match case exactly; "and" becomes a plain keyword.
				if (keyword == "AND")
				{
					context.Append(new QueryAndExpression());
				}
				else if (keyword == "OR")
				{
					context.Append(new QueryOrExpression());
				}
				else
				{
					context.Append(new QueryKeywordExpression(keyword));
				}
			}

			#endregion // Operators
		}

		/// <summary>
		/// Defines a state machine state that represents a quoted, fully qualified keyword.
		/// </summary>
		private class QuotedKeywordExpressionState :
			ParseState
		{
			#region Variables

			private readonly StringBuffer value;
			/// <summary>
			/// Holds the closing quote character. It is changed to 'x' once the closing quote is
			/// seen, so 'x' marks a closed quote.
			/// </summary>
			private char m;
			private const string operators = @"!=<>:~";

			#endregion // Variables

			#region Constructors

			/// <summary>
			/// Initializes a new instance of the <see cref="QuotedKeywordExpressionState"/> class.
			/// </summary>
			/// <param name="m">The value that marks the ending of the quoted keyword.</param>
			internal QuotedKeywordExpressionState(char m)
			{
				this.value = new StringBuffer();
				this.m = m;
			}

			#endregion // Constructors

			#region Operators

			/// <summary>
			/// Accepts the specified character and continues the keyword parsing.
			/// </summary>
			/// <param name="context">The parser context.</param>
			/// <param name="c">The character to accept.</param>
			internal override void Accept(CompilerContext context, char c)
			{
				// After the closing quote, only a space, an operator character or the end of input
				// may follow. An operator character is accepted but has no effect.
				if (this.m == 'x')
				{
					if (c == ' ')
					{
						context.Append(new QueryKeywordExpression(value.ToString()));
						context.State = new ExpressionState();
					}
					else if (operators.IndexOf(c) >= 0)
					{
						// ok: property match operator
					}
					else
					{
						this.UnexpectedCharacterError(context, c);
					}
				}
				else
				{
					if (c == this.m)
					{
						this.m = 'x';
					}
					else
					{
						value.Append(c);
					}
				}
			}

			/// <summary>
			/// Finishes the operation.
			/// </summary>
			/// <param name="context">The definition.</param>
			internal override void Finish(CompilerContext context)
			{
				if (this.m == 'x')
				{
					context.Append(new QueryKeywordExpression(value.ToString()));
				}
				else
				{
					// Reaching the end of input inside an open quote throws with no message.
					throw new QueryException();
				}
			}

			#endregion // Operators
		}

		/// <summary>
		/// Defines a state machine state that represents a value that is being
		/// matched against a named property.
		/// </summary>
		private class PropertyMatchOperatorState :
			ParseState
		{
			#region Variables

			private readonly string propertyName;
			private string value;

			#endregion // Variables

			#region Constructors

			/// <summary>
			/// Initializes a new instance of the <see cref="PropertyMatchOperatorState"/> class.
			/// </summary>
			/// <param name="propertyName">Name of the property for which the state is being evaluated.</param>
			/// <param name="c">The initial value of the operator.</param>
			internal PropertyMatchOperatorState(string propertyName, char c)
			{
				this.propertyName = propertyName;
				this.value = c.ToString();
			}

			#endregion // Constructors

			#region Operators

			internal override void Accept(CompilerContext context, char c)
			{
				// Only a second '=' joins the operator, so "<=" and "!=" are two-character
				// operators and anything after that starts the value.
				if (value.Length == 1 && c == '=')
				{
					value += c.ToString();
				}
				else if (c == ' ')
				{
					// A space right after the operator is rejected, so "name: value" throws.
					this.UnexpectedCharacterError(context, c);
				}
				else if (c == '\'' || c == '"')
				{
					// The operator text is turned into an enum value when the value starts.
					context.State = new QuotedPropertyMatchValueState(this.propertyName, 
						QueryPropertyExpression.GetOperator(this.value), c);
				}
				else
				{
					context.State = new PropertyMatchValueState(this.propertyName, 
						QueryPropertyExpression.GetOperator(this.value), c);
				}
			}

			internal override void Finish(CompilerContext context)
			{
				// A name and operator with no value at the end of input throws.
				throw new QueryException();
			}

			#endregion // Operators
		}

		/// <summary>
		/// Defines a keyword expression state indicates that the keyword is a property match 
		/// caluse that must be further evaluated.
		/// </summary>
		private class PropertyMatchValueState :
			ParseState
		{
			#region Variables

			private readonly string name;
			private QueryPropertyOperator oper;
			private readonly StringBuffer value;

			#endregion // Variables

			#region Constructors

			/// <summary>
			/// Initializes a new instance of the <see cref="PropertyMatchValueState"/> class.
			/// </summary>
			/// <param name="name">The name.</param>
			/// <param name="oper">The oper.</param>
			/// <param name="c">The c.</param>
			internal PropertyMatchValueState(string name, QueryPropertyOperator oper, char c)
			{
				this.value = new StringBuffer();
				this.value.Append(c);
				this.name = name;
				this.oper = oper;
			}

			#endregion // Constructors

			#region Operators

			/// <summary>
			/// Accepts the specified character and continues to parse the property match operation.
			/// </summary>
			/// <param name="context">The parser context.</param>
			/// <param name="c">The character to accept.</param>
			internal override void Accept(CompilerContext context, char c)
			{
				// An unquoted value ends at the first space. Quote characters inside it are kept
				// as literal text.
				if (c == ' ')
				{
					context.Append(new QueryPropertyExpression(this.name, this.value.ToString(), this.oper));
					context.State = new ExpressionState();
				}
				else
				{
					this.value.Append(c);
				}
			}

			/// <summary>
			/// Finishes the operation.
			/// </summary>
			/// <param name="context">The definition.</param>
			internal override void Finish(CompilerContext context)
			{
				context.Append(new QueryPropertyExpression(this.name, this.value.ToString(), this.oper));
			}

			#endregion // Operators
		}

		/// <summary>
		/// Defines a keyword expression state indicates that the keyword is a property match 
		/// caluse that must be further evaluated.
		/// </summary>
		private class QuotedPropertyMatchValueState :
			ParseState
		{
			#region Variables

			private readonly StringBuffer value;
			private readonly string name;
			private QueryPropertyOperator oper;
			private char m;

			#endregion // Variables

			#region Constructors

			/// <summary>
			/// Initializes a new instance of the <see cref="QuotedPropertyMatchValueState"/> class.
			/// </summary>
			/// <param name="name">The name.</param>
			/// <param name="oper">The oper.</param>
			/// <param name="m">The marker.</param>
			internal QuotedPropertyMatchValueState(string name, QueryPropertyOperator oper, char m)
			{
				this.value = new StringBuffer();
				this.name = name;
				this.oper = oper;
				this.m = m;
			}

			#endregion // Constructors

			#region Operators

			/// <summary>
			/// Accepts the specified character and continues to parse the property match operation.
			/// </summary>
			/// <param name="context">The parser context.</param>
			/// <param name="c">The character to accept.</param>
			internal override void Accept(CompilerContext context, char c)
			{
				if (this.m == 'x')
				{
					if (c == ' ')
					{
						context.Append(new QueryPropertyExpression(this.name, this.value.ToString(), this.oper));
						context.State = new ExpressionState();
					}
					else
					{
						// After the closing quote, only a space or the end of input may follow.
						this.UnexpectedCharacterError(context, c);
					}
				}
				else
				{
					if (c == this.m)
					{
						this.m = 'x';
					}
					else
					{
						this.value.Append(c);
					}
				}
			}

			/// <summary>
			/// Finishes the operation.
			/// </summary>
			/// <param name="context">The definition.</param>
			internal override void Finish(CompilerContext context)
			{
				if (this.m == 'x')
				{
					context.Append(new QueryPropertyExpression(this.name, this.value.ToString(), this.oper));
				}
				else
				{
					throw new QueryException();
				}
			}

			#endregion // Operators
		}

		#endregion // Nested Types
	}
}
