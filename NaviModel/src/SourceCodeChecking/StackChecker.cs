/*
 * Tracks OpenGL push and pop calls line by line across a file, using one stack for attribute
 * pushes and one for matrix pushes. It logs a PushPopLogic issue when a pop has no push, or when a
 * pop meets a push written in the other API spelling. The stacks persist between calls to line, so
 * one instance must be fed a file's lines in order.
 */
using System.Collections.Generic;

namespace NaviModel.SourceCodeChecking
{
	class StackChecker
	{
		List<string> stackAttrib = new List<string>();
		List<string> stackModel = new List<string>();

		public void giongin(string line)
		{

		}

		public void line(string s, string fn, int line, IssueRepo errors)
		{
			checkStack(s, fn, line, errors, "GL.PushAttrib", "GL.PopAttrib", stackAttrib);
			checkStack(s, fn, line, errors, "Gl.glPushAttrib", "Gl.glPopAttrib", stackAttrib);
			checkStack(s, fn, line, errors, "GL.PushMatrix", "GL.PopMatrix", stackModel);
			checkStack(s, fn, line, errors, "Gl.glPushMatrix", "Gl.glPopMatrix", stackModel);
		}

		/// <summary>
		/// The push is recorded before the pop is checked, so a line holding both balances itself.
		/// E.g. GL.PushMatrix followed by Gl.glPopMatrix pops GL.PushMatrix, which is not
		/// Gl.glPushMatrix, so it is reported.
		/// </summary>
		void checkStack(string s, string fn, int line, IssueRepo errors, string push, string pop, List<string> stack)
		{
			if (s.Contains(push))
			{
				stack.Add(push);
			}
			if (s.Contains(pop))
			{
				if (stack.Count <= 0)
				{
					errors.logProblem(WarningType.PushPopLogic, fn, line, s, "glPop() without push");
					return;
				}
				string stackitem = stack[stack.Count - 1];
				stack.RemoveAt(stack.Count - 1);
				if (stackitem != push)
				{
					errors.logProblem(WarningType.PushPopLogic, fn, line, s, "glPop() without push");
				}
			}
		}
	}
}
