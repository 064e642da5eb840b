/*
 * Each member other than None is a distinct single bit, so permissions combine with | and are
 * tested with &. None (0) means no bits are set.
 */
using System;

namespace ElriBex.Proself.Connection
{
	[Flags]
	public enum ProselfPermission
	{
		None = 0x0000,
		ReadOnly = 0x0001,
		WebPublic = 0x0002,
		Delivery = 0x0004,
		WebPublicSendMail = 0x0008,
		DeliverySendMail = 0x0010,
		WebPublicMailAuthForce = 0x0020,
		DeliveryMailAuthForce = 0x0040,
		WebPublicMailAuthUse = 0x0080,
		DeliveryMailAuthUse = 0x0100,
		WebPublicMailAuthAnonymous = 0x0200,
		DeliveryMailAuthAnonymous = 0x0400
	}
}
