using System;
using System.Collections.Generic;
using System.Linq;
using VSL;

namespace VSM
{
    #region delegate function

    public delegate string[] GetTimeSecDelegate(string fileName);

    #endregion

    #region Component Interface Enum_

    public enum DirPath 
    {
        WORKING,
        ORIGIN,
        ORIGIN_CAM,
        ORIGIN_CAM_META,
        ORIGIN_CAM_VIDEO,
        VS,
        VS_CAM,
        VS_CAM_SESSION,
    }

    public enum ResultCode
    {
        SUCCESS_OK = 0,                         // success (no error, no error message)

        /// <summary>
        /// Codes rise by one from each explicit start, so inserting a member shifts every later
        /// value; append new codes at the end of their group.
        /// </summary>
        WARNING_LOST_FRAME = 1001,              // lost frame
        WARNING_ALREADY_STOP,                   // already stop
        WARNING_CANCELLED_OPERATION = 2001,     // cancelled operation
        WARNING_WAIT_BUFFERING = 3001,          // wait buffering until finish

        /// <summary>
        /// Errors start at 5001 and warnings sit below it, so a code can be tested as an error with
        /// a check of 5001 or more.
        /// </summary>
        ERROR_INVALID_PARAM = 5001,             // invalid parameter
        ERROR_FILE_NOT_FOUND_IN_PATH,           // file not found in path
        ERROR_INVALID_FORMAT,                   // input format is not supported
        ERROR_NEED_SUMMARY_TIME,                // need summary time parameter
        ERROR_NEED_DENSITY_VALUE,               // need density parameter
        ERROR_NEED_OSD,                         // need osd mask refer by motion detection
        ERROR_NEED_TIME_ZONE_INFO,              // need time zone information
        ERROR_NEED_WORKING_DIR_PATH,            // need working coordination - camera folder path
        ERROR_NEED_META_FILE,                   // need metafile name (.sec)
        ERROR_TIME_OUT,                         // time out
        ERROR_WRONG_PACKET,                     // wrong packet
        /// <summary>
        /// Raised as an error but marks the last frame, so a handler should treat it as the end of
        /// output.
        /// </summary>
        ERROR_NOTIFY_END_FRAME,                 // special case - notify end to user
        ERROR_EVENT_NOT_FOUND,                  // event not found
        ERROR_MOTIONOVERLAP_INIT_FAULT,         // MotionOverlap initialize fault
        ERROR_WRITE_XML_FAULT,                  // Datafile write fault
        ERROR_FAIL,
        ERROR_NOT_ENOUGH_MEMORY_IN_VS,          // Not enough memory in Temporary Storage
        ERROR_ENOUGH_DISK_SPACE_IN_VS,          // Not enough disk space in Temporary Storage
        ERROR_EXPORT_SEC_FAIL,
        ERROR_FILE_DELETE_FAIL
    }

    public enum TimeSec
    {
        /// <summary>
        /// Its value 0 is the index of the meta list in the array that GetTimeSecDelegate returns;
        /// Video at 1 is the video-frame list.
        /// </summary>
        Meta,                                   // meta list index
        Video                                   // video-frame list index
    }

    public enum VSPassingType
    {
        VS_DIRECTION_NONE,                  // passing type none direction
        VS_DIRECTION_DEFAULT,               // default direction left(from horizontal to vertical)
        VS_DIRECTION_REVERSE                // reverse side default direction
    }

    public enum VSShownType 
    {
        VS_NoneShow = 0,                    // [none show]
        VS_Entrance = 1,                    // [entrance]
        VS_Exit = 2,                        // [exit]
        VS_Motion = 0x4,                    // [motion]
        VS_EnterAndExit = 0x8,              // [enter and exit]
        /// <summary>
        /// Not a bit flag: 0x9 equals VS_EnterAndExit | VS_Entrance, so a bitwise test against
        /// Entrance also matches Appear.
        /// </summary>
        VS_Appear = 0x9,                    // [appear] display all passing-path & motion info of objects
        /// <summary>
        /// 0xA equals VS_EnterAndExit | VS_Exit, so a bitwise test against Exit also matches
        /// Disappear.
        /// </summary>
        VS_Disappear = 0xA,                 // [disappear] display motion info only
        /// <summary>
        /// Keep this member last; its value is read as the count of shown types, so any new type
        /// goes above it.
        /// </summary>
        VS_NumAppearanceTypes = 0xB         // [count] do not touch this
    }
    #endregion

    #region Notify Function Type Defines

    public delegate void dNotify_Error(ResultCode errorCode, string errorMsg);   // dNotify_Error type
    public delegate void dNotify_Complete();                                     // dNotify_Complete type   
    public delegate void dNotify_Complete_String(string str);                    // dNotify_Complete type with string param
    public delegate void dNotify_Summary_Meta(List<TimeSection> chunkList, int totalVideoTime);      // dNotify_Summary_Meta type
    public delegate void dNotify_Progress_Integer(int integer);                  // dNotify_progress type with integer paramenter
    public delegate void dNotify_Progress_Float(float floting);                  // dNotify_progress type with float paramenter
    /// <summary>
    /// frameTime and frameBuffer are only meaningful when result is not an error code.
    /// </summary>
    public delegate void dNotify_Frame(ResultCode result, int frameTime, byte[] frameBuffer, int frameWidth, int frameHeight, string xml);    // dNotify_Frame type

    #endregion
}
