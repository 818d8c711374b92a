// Replacement server for the two mailing-list services that NewsletterController calls
// (Mailchimp's 3.0 list members and Campaign Monitor's v3.1 subscribers), over HTTPS on loopback.
// Valid keys and lists come from data/newsletter.json; members are kept in memory per list.
// Usage: node newsletter-server.js KEY_FILE CERT_FILE [PORT]
'use strict';
const https = require('https');
const fs = require('fs');
const crypto = require('crypto');
const path = require('path');

const settings = JSON.parse(fs.readFileSync(path.join(__dirname, 'data', 'newsletter.json'), 'utf8'));
const members = {};  // "service/list" -> { id: member }
const validEmail = (email) => typeof email === 'string' && /^[^@\s]+@[^@\s]+\.[^@\s]+$/.test(email);
const md5 = (text) => crypto.createHash('md5').update(text).digest('hex');

function mailchimp(req, body, url) {
  const match = url.pathname.match(/^\/3\.0\/lists\/([^/]+)\/members\/([^/]*)$/);
  if (!match) return [404, { title: 'Resource Not Found', status: 404, detail: 'The requested resource could not be found.' }];
  const key = (req.headers.authorization || '').replace(/^apikey /, '');
  if (!settings.mailchimp.keys.includes(key)) return [401, { title: 'API Key Invalid', status: 401, detail: 'Your API key may be invalid, or you\'ve attempted to access the wrong datacenter.' }];
  const list = decodeURIComponent(match[1]);
  if (!settings.mailchimp.lists.includes(list)) return [404, { title: 'Resource Not Found', status: 404, detail: 'The requested resource could not be found.' }];
  const kept = members['mailchimp/' + list] = members['mailchimp/' + list] || {};
  const id = match[2].toLowerCase();
  if (req.method === 'GET') return kept[id] ? [200, kept[id]] : [404, { title: 'Resource Not Found', status: 404, detail: 'The requested resource could not be found.' }];
  if (req.method !== 'PUT') return [405, { title: 'Method Not Allowed', status: 405, detail: 'The requested method and resource are not compatible.' }];
  let member;
  try { member = JSON.parse(body); } catch (e) { return [400, { title: 'JSON Parse Error', status: 400, detail: 'We encountered an unspecified JSON parsing error.' }]; }
  if (!validEmail(member.email_address)) return [400, { title: 'Invalid Resource', status: 400, detail: 'Please provide a valid email address.' }];
  if (md5(member.email_address.toLowerCase()) !== id) return [400, { title: 'Invalid Resource', status: 400, detail: 'The resource submitted could not be validated.' }];
  kept[id] = { id: id, email_address: member.email_address, status: member.status, list_id: list };
  return [200, kept[id]];
}

function campaignMonitor(req, body, url) {
  const match = url.pathname.match(/^\/api\/v3\.1\/subscribers\/([^/]+)\.json$/);
  if (!match) return [404, { Code: 404, Message: 'Not found' }];
  const basic = (req.headers.authorization || '').match(/^Basic (.+)$/);
  const key = basic ? Buffer.from(basic[1], 'base64').toString().split(':')[0] : '';
  if (!settings.campaignMonitor.keys.includes(key)) return [401, { Code: 50, Message: 'Must supply a valid HTTP Basic Authorization header' }];
  const list = decodeURIComponent(match[1]);
  if (!settings.campaignMonitor.lists.includes(list)) return [400, { Code: 101, Message: 'Invalid ListID' }];
  const kept = members['campaignmonitor/' + list] = members['campaignmonitor/' + list] || {};
  if (req.method === 'GET') {
    const found = kept[(url.searchParams.get('email') || '').toLowerCase()];
    return found ? [200, found] : [400, { Code: 203, Message: 'Subscriber not in list or has already been removed.' }];
  }
  if (req.method !== 'POST') return [405, { Code: 405, Message: 'Method not allowed' }];
  let subscriber;
  try { subscriber = JSON.parse(body); } catch (e) { return [400, { Code: 400, Message: 'Failed to deserialize your request.' }]; }
  if (!validEmail(subscriber.EmailAddress)) return [400, { Code: 1, Message: 'Invalid Email Address' }];
  kept[subscriber.EmailAddress.toLowerCase()] = { EmailAddress: subscriber.EmailAddress, State: 'Active' };
  return [201, subscriber.EmailAddress];
}

const [keyFile, certFile, port] = process.argv.slice(2);
https.createServer({ key: fs.readFileSync(keyFile), cert: fs.readFileSync(certFile) }, (req, res) => {
  let body = '';
  req.on('data', (chunk) => { body += chunk; });
  req.on('end', () => {
    const url = new URL(req.url, 'https://' + req.headers.host);
    const service = url.hostname.endsWith('.api.mailchimp.com') ? mailchimp : campaignMonitor;
    const [status, answer] = service(req, body, url);
    res.writeHead(status, { 'Content-Type': 'application/json; charset=utf-8' });
    res.end(JSON.stringify(answer));
  });
}).listen(Number(port || 443), '127.0.0.1');
