/*
 * Binds GlueWLib to this assembly once. The first call sets the main assembly and configures the
 * trial messages, trial periods and offline keys. A later call from this assembly does nothing,
 * and an already registered different assembly raises ApplicationException.
 */
using System;
using System.Reflection;
using GlueWLib;

namespace RegexDesigner
{
	public class Options
	{
		public static void InitializeGlueWLib()
		{
			Assembly asm = Assembly.GetExecutingAssembly();

			if (Application2.HasMainAssembly)
			{
				if (Application2.MainAssembly != asm)
				{
					throw new ApplicationException("GlueWLib already has another MainAssembly");
				}
			}
			else
			{
				Application2.MainAssembly = asm;

				Register.NotRegisteredMessage = "本製品は未登録のため、{1} 日間だけすべての機能をご利用いただけます。ご利用期限を過ぎると、コードの生成、テストの実行、カスタム ツールの実行ができなくなります。\r\n" +
					"あと {0} 日間利用することができます。ご利用期限が近づいたら、購入して登録してください。";
				Register.ExpiredMessage = "体験版のご利用期限を過ぎました。\r\n" +
					"コードの生成、テストの実行、Visual Studio.NET でのカスタム ツールの実行はできません。";
				Register.TrialExpireIn = TimeSpan.FromDays(14);
				Register.AllowTrial(TimeSpan.FromDays(7));
				OfflineKey.AllowOfflineKey = true;
			}
		}
	}

}
