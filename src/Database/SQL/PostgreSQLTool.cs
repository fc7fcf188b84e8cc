/*
 * Turns C# values into PostgreSQL literal text for building SQL by concatenation. Strings and
 * date/time values are dollar-quoted, numbers use invariant formatting, and booleans become true
 * or false. Two builders collect ORDER BY items and WHERE conditions and render each as one
 * fragment padded with spaces for appending to a query.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Alvotor.Utilities.Extensions;

namespace Alvotor.Utilities.Database.SQL
{
	public static class PostgreSQLTool
	{
		public static string FormatString(string value)
		{
			// A tag that the value holds, or ends with all but its last "$", would end the quoting early.
			var tag = "$str$";
			// Example: "a$str$b" contains the first tag, so the loop tries "$str0$". That tag does
			// not appear, so the result is "$str0$a$str$b$str0$". A null value concatenates as
			// empty and yields an empty literal.
			for (var index = 0; (value + "$").Contains(tag); index++)
			{
				tag = "$str" + index + "$";
			}
			return tag + value + tag;
		}

		public static string FormatString(string value, int maxLength)
		{
			return FormatString(value.Truncate(maxLength));
		}

		public static string FormatInt(int value)
		{
			return value.ToString();
		}

		public static string FormatLong(long value)
		{
			return value.ToString();
		}

		public static string FormatFloat(float value)
		{
			// Invariant culture keeps '.' as the decimal separator whatever the thread culture is.
			return value.ToString(CultureInfo.InvariantCulture);
		}

		public static string FormatDouble (double value)
		{
			return value.ToString (CultureInfo.InvariantCulture);
		}

		public static string FormatDate(DateTime value)
		{
			// Fixed tags are enough here because these date formats never produce a '$'.
			return "$df$" + value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "$df$";
		}

		public static string FormatTime(DateTime value)
		{
			return "$tf$" + value.ToString("HH:mm:ss", CultureInfo.InvariantCulture) + "$tf$";
		}

		public static string FormatDateTime(DateTime value)
		{
			return "$dtf$" + value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "$dtf$";
		}

		public static string FormatBoolean(bool value)
		{
			return (value ? "true" : "false");
		}

		public static bool IsEMailValid(string emailAddress)
		{
			if (string.IsNullOrEmpty(emailAddress))
			{
				return false;
			}

			var regex = new Regex("^[a-zA-Z]+(([\\'\\,\\.\\- ][a-zA-Z ])?[a-zA-Z]*)*\\s+<(\\w[-._\\w]*\\w@\\w[-._\\w]*\\w\\.\\w{2,4})>$|^(\\w[-._\\w]*\\w@\\w[-._\\w]*\\w\\.\\w{2,4})$");
			if (regex.IsMatch(emailAddress))
			{
				return true;
			}

			return false;
		}
	}

	public class QueryTool_OrderByClauseBuilder
	{
		public enum Operator
		{
			ASC,
			DESC
		}

		private class Wrapper
		{
			public Operator Op;
			public string Clause = "";
		}

		private List<Wrapper> _clauses = new List<Wrapper>();

		public void Clear()
		{
			_clauses.Clear();
		}

		public void Add(string clause, Operator op)
		{
			if (string.IsNullOrEmpty(clause))
			{
				return;
			}

			_clauses.Add(new Wrapper { Clause = clause, Op = op });
		}

		public override string ToString()
		{
			if (_clauses.Count <= 0)
			{
				return "";
			}

			var result = new StringBuilder();
			result.Append(" ");

			// Every item but the last is followed by its direction and a comma. For example, name
			// ASC then age DESC renders " name ASC, age DESC ".
			for (var index = 0; index < _clauses.Count - 1; index++)
			{
				result.Append(_clauses[index].Clause);
				result.Append(" ");
				result.Append(_clauses[index].Op);
				result.Append(", ");
			}
			result.Append(_clauses[_clauses.Count - 1].Clause);
			result.Append(" ");
			result.Append(_clauses[_clauses.Count - 1].Op);
			result.Append(" ");

			return result.ToString();
		}
	}

	public class QueryTool_WhereClauseBuilder
	{
		public enum Operator
		{
			NONE,
			AND,
			OR
		}

		private class Wrapper
		{
			public Operator Op;
			public string Clause = "";
		}

		private List<Wrapper> _clauses = new List<Wrapper> ();

		public void Clear()
		{
			_clauses.Clear();
		}

		public void Add(string clause, Operator op)
		{
			if (string.IsNullOrEmpty(clause))
			{
				return;
			}

			_clauses.Add(new Wrapper { Clause = clause, Op = op });
		}

		public override string ToString()
		{
			if (_clauses.Count <= 0)
			{
				return "";
			}

			var result = new StringBuilder();
			result.Append(" (");
		
			for (var index = 0; index < _clauses.Count - 1; index++)
			{
				result.Append(" (");
				result.Append(_clauses[index].Clause);
				result.Append(") ");
				// Each clause's operator joins it to the clause before, so the first clause's
				// operator is never printed. For example, a=1 (NONE) then b=2 (OR) renders " (
				// (a=1) OR  (b=2) ) ".
				result.Append(_clauses[index + 1].Op);
				result.Append(" ");
			}
			result.Append(" (");
			result.Append(_clauses[_clauses.Count - 1].Clause);
			result.Append(") ");
			result.Append(") ");

			return result.ToString();
		}
	}
}
