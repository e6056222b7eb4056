/*
 * Bundles a Microsoft Graph meeting attendance report with its attendance records, and both are
 * exposed to COM.
 */
using System.Collections.Generic;
using Microsoft.Graph;

[System.Runtime.InteropServices.ComVisible(true)]
public class VeldabexAttendanceReport
{
    public Microsoft.Graph.MeetingAttendanceReport meetingAttendanceReport { get; set; }
    public List<AttendanceRecord> attendanceRecords { get; set; } 
}
