namespace Veldabex.BizObjects
{
	public partial class Mandator
	{
		private Model.Exchangers.Exchangers _exchangeManager;

		/// <summary>The exchangers available in the mandator (configured in ExchangerTypes.config and Exchangers.config).</summary>
		public Model.Exchangers.Exchangers ExchangeManager
		{
			get
			{
				if (_exchangeManager == null)
				{
					lock (_lock)
					{
						if (_exchangeManager == null)
						{
							_exchangeManager = new Model.Exchangers.Exchangers(this);
						}
					}
				}
				return _exchangeManager;
			}
		}
	}
}
