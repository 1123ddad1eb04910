namespace Quatezo.Security.Cryptography.Pkcs {
	using System;
	using Quatezo.Security.Certificates;

	internal class /* OriginatorInfo */ Quatezo_WF : Quatezo_GB /* AsnEncodedData */
	{
		public Quatezo_EC Quatezo_HAD {
			get { return certificates; }
		}
		
		private Quatezo_EC certificates = new Quatezo_EC();

		// CRLs
		public Quatezo_LC Quatezo_I7D {
			get { return crls; }
		}
		private Quatezo_LC crls = new Quatezo_LC();

		/// <summary>
		/// True only when there are no certificates and no CRLs. The encoder then leaves out the
		/// originator info field entirely.
		/// </summary>
		public bool Quatezo_F8D {
			get {
				if (certificates.Count > 0) {
					return false;
				}
				return crls == null || crls.Count == 0;
			}
		}

		void Quatezo_GB.Quatezo_CTC(Quatezo_FB tag, bool constructed, int index) {
			Quatezo_JB.Quatezo_B1C(Quatezo_FB.M, tag, constructed);
		}

		Quatezo_GB Quatezo_GB.Quatezo_C1C(Quatezo_FB tag, bool constructed, int index) {
			switch (index) {
			case 0x10000:
				return new Quatezo_BB(certificates, 0, Quatezo_FB.L);
			case 0x10001:
				return new Quatezo_BB(crls, 1, Quatezo_FB.L);
			}
			return null;
		}

		void Quatezo_GB.Quatezo_D1C(Byte[] buffer, Int32 offset, Int32 count) {
		}
		
		void Quatezo_GB.Quatezo_I2B() {
		}

		/// <summary>
		/// Each collection is written only when it is non-empty, under context tags 0 and 1.
		/// </summary>
		void Quatezo_GB.Quatezo_E1C(Quatezo_LB writer) {
			System.Collections.ArrayList elements = new System.Collections.ArrayList();

			if (certificates != null && certificates.Count > 0) {
				elements.Add(new Quatezo_BB(certificates, 0, Quatezo_FB.L));
			}

			if (crls != null && crls.Count > 0) {
				elements.Add(new Quatezo_BB(crls, 1, Quatezo_FB.L));
			}

			writer.Quatezo_R2C(Quatezo_FB.M, elements);
		}
	}
}
