namespace RegexDesigner
{
	/// <summary>
	/// RegexType に指定できるバージョンを表す
	/// </summary>
	public enum RegexVersion
	{
		/// <summary>
		/// .NET Framework 1.x の Classic により解釈される場合
		/// </summary>
		Clr1
	}
}
