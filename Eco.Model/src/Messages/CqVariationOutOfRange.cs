/*
 * Gathers, for one master experiment, Cq values compared against other experiments on each assay.
 * Each AddInstance call stores the absolute master–slave difference and the slave Cq under a
 * (slave, assay) key, keeps the master Cq per assay, and adds the slave to a distinct list.
 * ExperimentNames then reports the slaves' names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eco.Model.Messages
{
	public class CqVariationOutOfRange
	{
		private readonly Experiment _master;
		private readonly IList<Experiment> _slave;
		
		public Dictionary <Tuple<Experiment, string>, double> CqVariations;
		public Dictionary <Tuple<Experiment, string>, double> AverageCqInSlaveOnAssay;
		public Dictionary <string, double> AverageCqInMasterOnAssay;
		
		public Experiment MasterExperiment
		{
			get {return _master; }
		}	
		
		public CqVariationOutOfRange (Experiment master)
		{
			_master = master;
			_slave = new List<Experiment> ();
			CqVariations = new Dictionary<Tuple<Experiment, string>, double> ();
			AverageCqInSlaveOnAssay = new Dictionary<Tuple<Experiment, string>, double> ();
			AverageCqInMasterOnAssay = new Dictionary<string, double> ();
		}
		
		public void AddInstance(Experiment slave, string assay, double masterCq, double slaveCq)
		{
			if (!_slave.Contains(slave)) _slave.Add(slave);
			
			double difference = Math.Abs (masterCq - slaveCq);
			Tuple<Experiment, string> key = Tuple.Create (slave, assay);
			// Dictionary.Add throws ArgumentException if the same slave and assay come twice;
			// master 20.5 and slave 22.0 store 1.5.
			CqVariations.Add (key, difference);
			
			AverageCqInSlaveOnAssay.Add (key, slaveCq);
			// Only the first master Cq seen for an assay is kept.
			if (!AverageCqInMasterOnAssay.ContainsKey (assay))
				AverageCqInMasterOnAssay.Add (assay, masterCq);
		}
		
		public IList<string> ExperimentNames 
		{
			get 
			{
				// Slaves sharing a name appear once.
				return CqVariations.Keys.Select (key => key.Item1.Name).Distinct ().ToList ();
			}
		}
	}
}
