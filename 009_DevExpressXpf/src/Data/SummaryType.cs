/*
 * Five aggregate kinds, numbered in declaration order from Sum = 0 to Count = 4.
 */
using DevExpress.Xpf.Data.Native;

namespace DevExpress.Xpf.Data {
	public enum SummaryType { Sum, Avg, Min, Max, Count }
}
