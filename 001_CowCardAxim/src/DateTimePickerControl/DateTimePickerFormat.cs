/*
 * Long and Short formats for the date-time picker, numbered 0 and 1.
 */
namespace DateTimePickerControl
{
	public enum DateTimePickerFormat
	{
		Long = 0,
		Short = 1
	}
}
