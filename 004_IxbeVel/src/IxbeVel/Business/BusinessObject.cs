/*
 * Serializable base between BaseClass and the entity types; its three protected constructors pass
 * a data name, a manager/apartment/key triple or serialization state straight to BaseClass.
 */
using System;
using System.Runtime.Serialization;
using VCLib.Entities;
namespace IxbeVel.Business
{
	[SerializableAttribute]
	public class BusinessObject : BaseClass
	{
		protected BusinessObject(string DataName) : base(DataName) {}
		protected BusinessObject(VCLib.Entities.Manager od, VCLib.ExpressionsEx.Apartment apartment, object pkValue) : base(od, apartment, pkValue) {}
		protected BusinessObject(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}
}
