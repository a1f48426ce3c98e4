using System;
using System.Runtime.InteropServices;

namespace GarlaDor.Equipment
{
    /// <summary>
    /// Explicit values; the option numbers in the comments are kept as they stand.
    /// </summary>
    public enum EquipmentType
    {
	    ClickOnce		    =  0,	// * option 2 A
	    PayMoney		    =  1,	// * option 3 A
	    ClickMulti		    =  2,	// * option 5
	    ClickOnceTime	    =  3,	// * option 4 A
	    ClickMultiFixed	    =  4,	// - not used
        PayWithCoins	    =  5,	// * option 6
        Feedback            =  6    // * option 7
    }

    public enum SystemEventType
    {
        Error,
        Info,
        Debug
    }

    /// <summary>
    /// Awaiting* values mark a request sent and a reply pending; the pair in each comment lists the
    /// states that end the wait.
    /// </summary>
    public enum EquipmentState
    {
        None,
        AwaitingIdle,		// request idle awaiting idle or active
        Idle,		        // has been started (respond to any request)
        AwaitingReserv,	    // request awaiting reserved or active
        Reserved,	        // reserved by us...
        AwaitingStart,	    // request idle awaiting idle or active
        Active,	            // active and paid
        Service		        // service mode - no money need to activate
    }

    public enum EquipmentStatus
    {
        Disabled,
        Enabled
    }

    /// <summary>
    /// No explicit values, so each command's numeric code is its position; reordering changes the
    /// values sent in Request.Cmd.
    /// </summary>
    public enum EquipmentCommand
    {
	    Idle			,	// - idle without any reservation
	    Reserve			,	// - reserve
	    ClickOnce		,	// * option 2
	    PayMoney		,	// * option 3
	    ClickMulti		,	// * option 5
	    GetStatus		,	// - no changes and id return state
	    PayWithCoins	,	// * option 6
	    ClickFeedback	,	// * option 7
	    GOTO_BOOTLOADER	,	// - service: restart into the bootloader
	    SERVICE_ON		,	// - service: enter the service menu
	    SERVICE_OFF		,	// - service: leave the service menu
	    ALLOW_BL_UPDATE	,	// - service: allow a bootloader image
	    READ			,	// - service: read parameter
	    WRITE			,	// - service: write parameter (code << 24 | value)
	    PERSIST			,	// - service: save parameters to flash
	    HW_RESET			// - service: restart
    }

    public enum EquipmentResponse
    {
        NoConnection,
        NoResponse,
        Active,
        Ok
    }

    /// <summary>
    /// Pack = 1 keeps the fields contiguous with no padding, so the frame size is the sum of the
    /// field sizes plus the enum's underlying int.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct Request
    {
        public uint Magic;
        public UInt64 Dst;
        public UInt64 Key1;
        public EquipmentCommand Cmd;
        /// <summary>
        /// Carries the command argument sent with Cmd.
        /// </summary>
        public Int32 iVal;
        public UInt64 Key2;
    };

    /// <summary>
    /// Same packing rule as Request; Sts is read back as an EquipmentState, so its numeric order
    /// must match the values the equipment returns.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct Response
    {
        public uint Magic;
        public UInt64 Src;
        public UInt64 Key1;
        public EquipmentState Sts;
        public UInt64 Key2;
    };
}
