/*
 * A process-wide table maps a namespace prefix to a ResourceManager for one embedded resource. A
 * message lookup uses the manager whose prefix matches the type's namespace most specifically.
 * LoadResource must run for a covering namespace before GetMessage, or GetMessage returns null.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace ElriBex.Common.Resource
{
	/// <summary>
	/// 各ライブラリのメッセージリソースを登録し、型と番号からメッセージを取り出します。
	/// </summary>
	public class ResourceMessage
	{
		/// <summary>
		/// デフォルト名前空間をキーにした ResourceManager
		/// </summary>
		private static Hashtable managers = new Hashtable();

		/// <summary>
		/// アセンブリに埋め込まれたリソース defaultNamespace + "." + resourceFile を登録します。
		/// </summary>
		public static void LoadResource( string defaultNamespace, string resourceFile, Assembly assembly )
		{
			lock( managers.SyncRoot )
			{
				// Registering the same namespace again replaces its earlier manager.
				managers[defaultNamespace] = new ResourceManager( defaultNamespace + "." + resourceFile, assembly );
			}
		}

		/// <summary>
		/// 型の名前空間に最も長く一致する登録済みリソースから、現在の UI カルチャの
		/// メッセージ（キーは 型名_番号）を返します。
		/// </summary>
		public static string GetMessage( Type type, int number )
		{
			ResourceManager manager = null;
			int length = -1;
			string typeNamespace = type.Namespace ?? "";
			lock( managers.SyncRoot )
			{
				foreach( DictionaryEntry entry in managers )
				{
					string ns = (string)entry.Key;
					// Matching stops at dot boundaries. For namespace A.B.C, keys A and A.B both
					// match and A.B wins by length, while a key A.BX does not match.
					if( ns.Length > length && ( typeNamespace == ns || typeNamespace.StartsWith( ns + "." ) ) )
					{
						manager = (ResourceManager)entry.Value;
						length = ns.Length;
					}
				}
			}
			if( manager == null )
			{
				return null;
			}
			return manager.GetString( type.Name + "_" + number, CultureInfo.CurrentUICulture );
		}
	}
}
