namespace PMSConnector.Server
{
	/// <summary>
	/// Class for a Slida Patienten Informations File
	/// </summary>
	public class PatientData
	{
		/// <summary>
		/// Fields stay null until set; the SLIDAFile writers read these fields and call string
		/// methods on them.
		/// </summary>
		private string m_name;
		private string m_firstName;
		private string m_dateOfBirth;
		private string m_extCardIndex;
		/// <summary>
		/// InputFile.Parse sets this to "?" when the CSV row has fewer than six fields.
		/// </summary>
		private string m_sex;
		/// <summary>
		/// InputFile.Parse sets this to an empty string when the CSV row has fewer than five
		/// fields.
		/// </summary>
		private string m_permanentDentist;

		/// <summary>
		/// Patientens Name
		/// </summary>
		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		/// <summary>
		/// Patientens Vorname
		/// </summary>
		public string FirstName
		{
			get { return m_firstName; }
			set { m_firstName = value; }
		}

		/// <summary>
		/// Patientens Geburtsdatum
		/// </summary>
		public string DateOfBirth
		{
			get { return m_dateOfBirth; }
			set { m_dateOfBirth = value; }
		}

		/// <summary>
		/// Krankenkassen ID-Nummer
		/// </summary>
		public string ExtCardIndex
		{
			get { return m_extCardIndex; }
			set { m_extCardIndex = value; }
		}

		/// <summary>
		/// Geschlecht
		/// </summary>
		public string Sex
		{
			get { return m_sex; }
			set { m_sex = value; }
		}

		/// <summary>
		/// Zahnarzt
		/// </summary>
		public string PermanentDentist
		{
			get { return m_permanentDentist; }
			set { m_permanentDentist = value; }
		}
	}
}
