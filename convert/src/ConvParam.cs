/*
 * Holds five conversion settings, three integers and two strings, which are filled by the
 * constructor and can later be read or replaced through matching properties.
 */
using System;

namespace convert
{
	public class ConvParam
	{
		/// <summary>
		/// Each argument is stored exactly as passed, so null strings and zero or negative numbers
		/// are kept without any check.
		/// </summary>
		public ConvParam (int vb, int ab, int fps, String inp, String outp)
		{
			this.vb=vb;
			this.ab=ab;
			this.fps=fps;
			this.input=inp;
			this.output=outp;
		}

		/// <summary>
		/// The setters overwrite their fields directly and have no side effects.
		/// </summary>
		public int Vb{
			set {vb=value;}
			get {return (vb);}
		}

		public int Ab {
			set {ab=value;}
			get {return (ab);}
		}

		public int Fps {
			set {fps=value;}
			get {return (fps);}
		}

		public string Input {
			set {input=value;}
			get {return (input);}
		}

		public string Output {
			set {output=value;}
			get {return (output);}
		}

		private int vb;
		private int ab;
		private int fps;
		private String input;
		private String output;

	}
}
