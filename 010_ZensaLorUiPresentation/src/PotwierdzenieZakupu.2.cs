/*
 * Detects a completed purchase by comparing the license keys seen before checkout with the keys
 * seen now: the first non-blank current key that is absent from the earlier set counts as new.
 * SprobujRozstrzygnac turns a match into a success result, and ZnajdzNowyKlucz returns the key
 * itself. Both methods build the known set the same way, so they agree on which key is new.
 */
using System;
using System.Collections.Generic;
using ZensaLor.Ui.Presentation.Mapowanie;
namespace ZensaLor.Ui.Presentation
{
	public static class PotwierdzenieZakupu
	{
		public static WynikPlatnosci SprobujRozstrzygnac(IReadOnlyCollection<string> kluczePrzed, IReadOnlyCollection<string> kluczeTeraz, string nazwaProgramu, string nazwaPoziomu)
		{
			if (kluczeTeraz == null)
			{
				return null;
			}
			// Keys are trimmed and compared ignoring case, and blank ones are skipped. Example:
			// before {'ABC'} and now {' abc ', 'XYZ'}; ' abc ' matches, so 'XYZ' is the new key. A
			// null earlier list makes any non-blank current key new.
			HashSet<string> znane = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			if (kluczePrzed != null)
			{
				foreach (string item in kluczePrzed)
				{
					if (!string.IsNullOrWhiteSpace(item))
					{
						znane.Add(item.Trim());
					}
				}
			}
			foreach (string before in kluczeTeraz)
			{
				if (!string.IsNullOrWhiteSpace(before) && !znane.Contains(before.Trim()))
				{
					return WynikPlatnosci.Powodzenie(ZdaniaZakupu.Kupiono(nazwaProgramu, nazwaPoziomu));
				}
			}
			return null;
		}

		public static string ZnajdzNowyKlucz(IReadOnlyCollection<string> kluczePrzed, IReadOnlyCollection<string> kluczeTeraz)
		{
			if (kluczeTeraz == null)
			{
				return null;
			}
			HashSet<string> znane = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			if (kluczePrzed != null)
			{
				foreach (string item in kluczePrzed)
				{
					if (!string.IsNullOrWhiteSpace(item))
					{
						znane.Add(item.Trim());
					}
				}
			}
			foreach (string after in kluczeTeraz)
			{
				if (!string.IsNullOrWhiteSpace(after) && !znane.Contains(after.Trim()))
				{
					return after.Trim();
				}
			}
			return null;
		}
	}
}
