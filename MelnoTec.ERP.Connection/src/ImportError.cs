/*
 * Bindable holder for one import error: a type string and its named parameters. ToString leaves
 * the formatting of both to a shared helper.
 */
using MelnoTec.Common;
using System;
using System.Collections.Generic;

namespace MelnoTec.ERP.Connection
{
	public class ImportError : BindableClass
	{
		public string Type { get => GetProperty<string>("Type"); set => SetProperty(value, "Type"); }

		public Dictionary<string, string> Params { get => GetProperty<Dictionary<string, string>>("Params"); set => SetProperty(value, "Params"); }

		public override string ToString()
		{
			return ImportErrorToStringHelper.ImportErrorToString(Type, Params);
		}
	}
}
