/*
 * Splits a Main-style argument array into option names and the values that follow each one. Only
 * the string[] constructor runs Parse, which creates both collections that the query methods read.
 * An argument of two or more characters starting with "-" or "/" starts a new option, and the
 * arguments after it become its values. Values that come before any option are filed under the
 * empty name "".
 */
using System;
using System.Collections;

namespace ElriBex.Common.CommandLine
{

	/// <summary>
	/// コマンドライン引数を解析するクラスです。
	/// </summary>
	public class CommandLineParser
	{
		/// <summary>
		/// Maps an option name, stored without its "-" or "/", to an ArrayList of its values; an
		/// option given with no values has no entry here.
		/// </summary>
		protected Hashtable param;
		protected ArrayList options;
		
		public CommandLineParser()
		{
			
		}
		
		/// <param name="arg">Recething args are Main(string[] args) </param>
		public CommandLineParser(string[] arg)
		{
			Parse(arg);
		}
		
		/// <summary>
		/// オプションを持つかどうか
		/// </summary>
		public bool HasOption(string option)
		{
			// The match is case-sensitive and uses the bare name, so "-v" on the command line is
			// found by HasOption("v").
			return options.Contains(option);
		}
		/// <summary>
		/// 指定したオプションの一番目の引数を取得
		/// </summary>
		/// <param name="option">オプション</param>
		/// <returns>指定したオプションの 1 番目の引数</returns>
		public string GetSingleParameter(object option)
		{
			string[] param = GetParameter(option);
			if(param == null || param.Length < 1)
				return null;

			return param[0];
		}
		
		/// <summary>
		/// 引数の取得
		/// </summary>
		/// <param name="option">指定したオプション</param>
		/// <returns>指定したオプションのすべての引数</returns>
		public string[] GetParameter(object option)
		{
			if(param[option] != null){
				return (string[])((ArrayList)param[option]).ToArray(typeof(string));
			}
			
			return null;
		}
		
		/// <summary>
		/// コマンドラインを連結して取得
		/// </summary>
		/// <param name="option">引数</param>
		/// <returns>指定した引数の引数</returns>
		public string GetFullParameter(object option)
		{
			string param = "";
			ArrayList tmp =  this.param[option] as ArrayList;
			if(tmp != null){
				foreach(string p in tmp){
					param += p + " ";
				}
				// Drops the trailing space: values "a" and "b" build "a b " and return "a b".
				param = param.Substring(0, param.Length -1);
			}
			
			return param;
		}
		
		private bool Parse(string[] arg)
		{
			param = new Hashtable();
			options = new ArrayList();

			//オプション指定がされた時にセットする
			//以降の引数はこのオプションの引数として扱われる
			string option = null; 

			// Example: {"x", "-o", "a", "b", "/v"} gives options ["", "o", "v"] and param {"":
			// ["x"], "o": ["a", "b"]}, with no param entry for "v".
			foreach (string s in arg)
			{
				if(s.StartsWith("-",StringComparison.Ordinal) || s.StartsWith("/",StringComparison.Ordinal)){

					if(s.Length >= 2){
						// "-" や "/" 単体はパスとして扱いたい(ファイル名に "-" が使われているケース対策)
						option = s.Substring(1,s.Length - 1);
						options.Add(option);
						continue;
					}
				}

				//param
				if(option != null){	//引数前にオプション名があった場合
					if(param[option] != null){
						((ArrayList)param[option]).Add(s);
					}else{
						ArrayList list = new ArrayList();
						list.Add(s);
						param.Add(option,list);
					}
				}else{	//オプション名がなかった場合
					options.Add("");
					if(param[""] != null){
						((ArrayList)param[""]).Add(s);
					}else{
						ArrayList list = new ArrayList();
						list.Add(s);
						param.Add("",list);
					}
				}
			}
			return true;
		}
	}
}
