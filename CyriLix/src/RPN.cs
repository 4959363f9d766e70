/*
 * Evaluates a space-separated postfix expression once for each ASCII byte of an identifier,
 * carrying a running integer key from one character to the next, to derive a five-digit code.
 * Setting the expression tokenizes it and rejects unknown operands at once. Calculate calls
 * Process for each byte: operand tokens go onto the shared stack, and operators pop their operands
 * and push the result, with the names key, i and c resolving to the running key, the character
 * index and the byte. The top of the stack becomes the new key, and the stack is emptied before
 * the next character.
 */
using System;
using System.Collections;
using System.Text;

namespace CyriLix
{
	internal class RPN
	{
		private String rpn = "";
		private Stack stack = null;
		private String[] tok = null;
		/// <summary>
		/// The last three entries are operand names, not operators: nExpr excludes them from
		/// IsOper, while InitRPN's scan still accepts them as valid tokens.
		/// </summary>
		private String[] oper = new String [] {"+", "-", "*", "/", "&&", "||", "!", "==", 
							  "<=", ">=", "<", ">", "%", "<<", ">>", "&", "|", "~", "^", "key", "i", "c"};
		private int nExpr;

		/// <summary>
		/// Before InitRPN runs, nExpr is 0, so no token counts as an operator.
		/// </summary>
		private bool IsOper(String token)
		{
			for (int i = 0; i < nExpr; i ++)
			{
				if (token == oper[i])
					return true;
			}
			return false;
		}
		public RPN()
		{
			stack = new Stack();
		}
		public RPN(String _rpn)
		{
			rpn = _rpn;
			stack = new Stack();
			InitRPN();
		}
		public String Expression
		{
			set 
			{
				rpn = value; 
				InitRPN(); 
			}
		}
		private void InitRPN()
		{
			// Splitting on single spaces turns repeated spaces into empty tokens; these pass the
			// check here and Process skips them.
			tok = rpn.Trim().Split(new char[] {' '});
			for (int i = 0; i < tok.Length; i ++)
			{
				String t = tok[i];
				int j;
				for (j = 0; j < oper.Length; j ++)
				{
					if (t == oper[j])
						break;
				}
				if (j >= oper.Length)
				{
					for (j = 0; j < t.Length; j ++)
					{
						// Only characters are checked here, so a token such as "1-2" passes and
						// fails later in Int32.Parse as an RPNError.
						if (!Char.IsNumber(t, j) && t[j]!='-' && t[j] != '+')
							throw new LicenseException(LicenseValidator.ExceptionTypes.RPNError, String.Format("Invalid operand in RPN expression: {0}", t));
					}
				}
			}
			nExpr = oper.Length - 3;
		}
		/// <summary>
		/// The key starts at 0 and is masked to 16 bits, then zero-padded to five digits. For "key
		/// c +" and "AB": 0+65=65, then 65+66=131, giving "00131". A key of 0x12345 becomes 0x2345,
		/// giving "09029".
		/// </summary>
		public String Calculate(String ident)
		{
			if (rpn == "")
			{
				throw new LicenseException(LicenseValidator.ExceptionTypes.RPNError, "Invalid RPN expression");
			}
			int key = 0;
			// Encoding.ASCII replaces non-ASCII characters with '?' before they are processed.
			byte [] asc = Encoding.ASCII.GetBytes(ident);
			for (int i = 0; i < asc.Length; i ++)
			{
				Process(asc[i], i, ref key);
			}
			key &= 0xffff;
			return String.Format("{0,5:D5}", key);
		}
		/// <summary>
		/// Exceptions on any token, such as running out of stack or dividing by zero, are reported
		/// as an RPNError naming that token. Strings and ints are both stored on the stack, and
		/// Operand parses them back through ToString.
		/// </summary>
		private void Process(byte c, int i, ref int key)
		{
			String s = null;
			for (int j = 0; j < tok.Length; j ++)
			{
				try
				{
					s = tok[j];
					if (s == "")
						continue;
					if (IsOper(s))
						Evaluate(s, c, i, key);
					else
						stack.Push(s);
				}
				catch (Exception)
				{
					throw new LicenseException(LicenseValidator.ExceptionTypes.RPNError, String.Format("RPN processing error. Token: {0}", s));
				}
			}
			String v;
			try
			{
				v = stack.Pop().ToString();
				key = Int32.Parse(v);
			}
			catch (Exception)
			{
				throw new LicenseException(LicenseValidator.ExceptionTypes.RPNError, "RPN processing error");
			}
			// Only the top value counts; anything left over is discarded so the next character
			// starts with an empty stack.
			while (stack.Count > 0)
			{
				stack.Pop();
			}
		}
		/// <summary>
		/// Built on first use and shared by every instance.
		/// </summary>
		static Hashtable OperatorCodes = null;
		/// <summary>
		/// The key is passed by value, so operators only read it; Process replaces it afterwards
		/// from the stack top.
		/// </summary>
		private void Evaluate(String token, byte c, int i, int key)
		{
			if (OperatorCodes == null)
			{
				OperatorCodes = new Hashtable(38, 0.5F);
				OperatorCodes.Add("+", 0);
				OperatorCodes.Add("-", 1);
				OperatorCodes.Add("*", 2);
				OperatorCodes.Add("/", 3);
				OperatorCodes.Add("%", 4);
				OperatorCodes.Add("&", 5);
				OperatorCodes.Add("|", 6);
				OperatorCodes.Add("^", 7);
				OperatorCodes.Add("&&", 8);
				OperatorCodes.Add("||", 9);
				OperatorCodes.Add(">>", 10);
				OperatorCodes.Add("<<", 11);
				OperatorCodes.Add("==", 12);
				OperatorCodes.Add(">=", 13);
				OperatorCodes.Add("<=", 14);
				OperatorCodes.Add(">", 15);
				OperatorCodes.Add("<", 16);
				OperatorCodes.Add("!", 17);
				OperatorCodes.Add("~", 18);
			}
			int v1, v2;
			int res = 0;
			switch ((int)OperatorCodes[token])
			{
				case 0:
					Get2Ops(out v1, out v2, c, i, key);
					res = v1 + v2;
					break;
				case 1:
					Get2Ops(out v1, out v2, c, i, key);
					// v1 is the top of the stack (right operand) and v2 the one below, so "10 3 -"
					// gives 7, and /, %, shifts and comparisons follow the same order.
					res = v2 - v1;
					break;
				case 2:
					Get2Ops(out v1, out v2, c, i, key);
					res = v1 * v2;
					break;
				case 3:
					Get2Ops(out v1, out v2, c, i, key);
					res = v2 / v1;
					break;
				case 4:
					Get2Ops(out v1, out v2, c, i, key);
					res = v2 % v1;
					break;
				case 5:
					Get2Ops(out v1, out v2, c, i, key);
					res = v2 & v1;
					break;
				case 6:
					Get2Ops(out v1, out v2, c, i, key);
					res = v2 | v1;
					break;
				case 7:
					Get2Ops(out v1, out v2, c, i, key);
					res = v2 ^ v1;
					break;
				case 8:
					Get2Ops(out v1, out v2, c, i, key);
					res = (v1 != 0 && v2 != 0) ? 1 : 0;
					break;
				case 9:
					Get2Ops(out v1, out v2, c, i, key);
					res = (v1 != 0 || v2 != 0) ? 1 : 0;
					break;
				case 10:
					Get2Ops(out v1, out v2, c, i, key);
					res = v2 >> v1;
					break;
				case 11:
					Get2Ops(out v1, out v2, c, i, key);
					// C# uses only the low five bits of an int shift count, so "1 33 <<" gives 2.
					res = v2 << v1;
					break;
				case 12:
					Get2Ops(out v1, out v2, c, i, key);
					res = (v1 == v2) ? 1 : 0;
					break;
				case 13:
					Get2Ops(out v1, out v2, c, i, key);
					res = (v2 >= v1) ? 1 : 0;
					break;
				case 14:
					Get2Ops(out v1, out v2, c, i, key);
					res = (v2 <= v1) ? 1 : 0;
					break;
				case 15:
					Get2Ops(out v1, out v2, c, i, key);
					res = (v2 > v1) ? 1 : 0;
					break;
				case 16:
					Get2Ops(out v1, out v2, c, i, key);
					res = (v2 < v1) ? 1 : 0;
					break;
				case 17:
					Get1Op(out v1, c, i, key);
					res = (v1 == 0) ? 1 : 0;
					break;
				case 18:
					Get1Op(out v1, c, i, key);
					res = (~v1);
					break;
			}
			stack.Push(res);
		}
		/// <summary>
		/// The first pop is the right-hand operand; operand names are resolved only after both
		/// values are popped.
		/// </summary>
		private void Get2Ops(out int v1, out int v2, byte c, int i, int key)
		{
			String s2 = stack.Pop().ToString();
			String s1 = stack.Pop().ToString();
			v1 = Operand(s2, c, i, key);
			v2 = Operand(s1, c, i, key);
		}
		private void Get1Op(out int v1, byte c, int i, int key)
		{
			String s2 = stack.Pop().ToString();
			v1 = Operand(s2, c, i, key);
		}
		private int Operand(String op, byte c, int i, int key)
		{
			switch (op)
			{
				case "key":
					return key;
				case "i":
					return i;
				case "c":
					return c;
				default:
					return Int32.Parse(op);
			}
		}
	}
}
