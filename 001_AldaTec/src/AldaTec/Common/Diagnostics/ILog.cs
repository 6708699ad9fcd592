using System;

namespace AldaTec.Diagnostics
{
	/// <summary>
	/// The main logging class.
	/// </summary>
	public interface ILog
	{
		/// <summary>
		/// Indicates that the log is in debug mode or not.
		/// </summary>
		/// <returns><c>true</c> if the log is in debug mode, <c>false</c> if not.</returns>
		bool IsDebugEnabled {
			get;
		}
		/// <summary>
		/// Indicates that the log is in info mode or not.
		/// </summary>
		/// <returns><c>true</c> if the log is in info mode, <c>false</c> if not.</returns>
		bool IsInfoEnabled {
			get;
		}
		/// <summary>
		/// Indicates that the log is in warn mode or not.
		/// </summary>
		/// <returns><c>true</c> if the log is in warn mode, <c>false</c> if not.</returns>
		bool IsWarnEnabled {
			get;
		}
		/// <summary>
		/// Indicates that the log is in error mode or not.
		/// </summary>
		/// <returns><c>true</c> if the log is in error mode, <c>false</c> if not.</returns>
		bool IsErrorEnabled {
			get;
		}
		/// <summary>
		/// Indicates that the log is in fatal mode or not.
		/// </summary>
		/// <returns><c>true</c> if the log is in fatal mode, <c>false</c> if not.</returns>
		bool IsFatalEnabled {
			get;
		}
		/// <summary>
		/// Writes a debug formatted message.
		/// </summary>
		/// <param name="format">A .NET format string.</param>
		/// <param name="values">The data values.</param>
		void Debug(object message);
		/// <summary>
		/// The format overloads take values as params, so a call with no values still goes through
		/// the format path.
		/// </summary>
		void Debug(string format, params object[] values);
		void Debug(object message, Exception t);
		/// <summary>
		/// The exception comes before the params array because params must be the last parameter.
		/// </summary>
		void Debug(string format, Exception t, params object[] values);
		/// <summary>
		/// Writes an informative formatted message.
		/// </summary>
		/// <param name="format">A .NET format string.</param>
		/// <param name="values">The data values.</param>
		void Info(object message);
		void Info(string format, params object[] values);
		void Info(object message, Exception t);
		void Info(string format, Exception t, params object[] values);
		/// <summary>
		/// Writes a warning formatted message.
		/// </summary>
		/// <param name="format">A .NET format string.</param>
		/// <param name="values">The data values.</param>
		void Warn(object message);
		void Warn(string format, params object[] values);
		void Warn(object message, Exception t);
		void Warn(string format, Exception t, params object[] values);
		/// <summary>
		/// Writes an error formatted message.
		/// </summary>
		/// <param name="format">A .NET format string.</param>
		/// <param name="values">The data values.</param>
		void Error(object message);
		void Error(string format, params object[] values);
		void Error(object message, Exception t);
		void Error(string format, Exception t, params object[] values);
		/// <summary>
		/// Writes a fatal formatted message.
		/// </summary>
		/// <param name="format">A .NET format string.</param>
		/// <param name="values">The data values.</param>
		void Fatal(object message);
		void Fatal(string format, params object[] values);
		void Fatal(object message, Exception t);
		void Fatal(string format, Exception t, params object[] values);
	}
}
