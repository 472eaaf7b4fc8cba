/*
 * Holds the settings for one conversion: the integers vb, ab and fps, input and output paths, and
 * a title, set through the full constructor or the properties.
 */
namespace CommonLib
{
	public class ConvParam
	{
		private int vb;
		private int ab;
		private int fps;
		private string input;
		private string output;
		private string title;
		/// <summary>
		/// Leaves the strings null and the integers zero, so callers must fill the properties
		/// themselves.
		/// </summary>
		public ConvParam(){}
		public ConvParam(int vb,int ab,int fps,string inp,string outp,string title){
			this.vb	 = vb;
			this.ab	 = ab;
			this.fps = fps;
			input	 = inp;
			output = outp;
			this.title = title;
		}
		public int Vb {
			get { return vb; }
			set { vb = value; }
		}
		public int Ab {
			get { return ab; }
			set { ab = value; }
		}
		public int Fps {
			get { return fps; }
			set { fps = value; }
		}
		public string Input {
			get { return input; }
			set { input = value; }
		}
		public string Output {
			get { return output; }
			set { output = value; }
		}
		public string Title {
			get { return title; }
			set { title = value; }
		}
	}
}
